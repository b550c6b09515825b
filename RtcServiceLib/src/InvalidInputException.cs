/*
 * An application exception whose sole content is the message string given.
 */
using System;

public class InvalidInputException : System.ApplicationException {
  public InvalidInputException(string message) : base(message) {
  }
}
