/*
 * An application exception carrying a message and nothing else beyond it.
 */
using System;

public class RtcDllCallException : System.ApplicationException {
  public RtcDllCallException(string message) : base(message) {
  }
}
