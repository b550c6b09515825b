/*
 * Application exception holding just a message, passed straight to the base.
 */
using System;

public class InitFailedException : System.ApplicationException {
  public InitFailedException(string message) : base(message) {
  }
}
