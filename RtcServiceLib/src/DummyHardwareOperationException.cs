/*
 * An application exception type that carries only its message text.
 */
using System;

public class DummyHardwareOperationException : System.ApplicationException {
  public DummyHardwareOperationException(string message) : base(message) {
  }
}
