/*
 * Exception type that only carries a message, passed straight to System.Exception.
 */
using UnityEngine;

public class FenmetoException : System.Exception {
  public FenmetoException(string msg) : base(msg) {
  }
}
