/*
 * Message-only application exception; it adds no fields or behaviour of its own.
 */
using System;

public class DummyOperationException : System.ApplicationException {
  public DummyOperationException(string message) : base(message) {
  }
}
