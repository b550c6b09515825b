/*
 * Message-only exception type deriving directly from the application exception base.
 */
using System;

public class NotCompatibleException : System.ApplicationException {
  public NotCompatibleException(string message) : base(message) {
  }
}
