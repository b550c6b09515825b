/*
 * Application exception that stores only the message handed to its constructor.
 */
using System;

public class RtcConnectionException : System.ApplicationException {
  public RtcConnectionException(string message) : base(message) {
  }
}
