/*
 * Holds a Steamworks exception handler whose empty body ignores every exception.
 */
using UnityEngine;
using System;

namespace Steamworks {
  public static class CallbackDispatcher {
    public static void ExceptionHandler(Exception e) {
    } //ExceptionHandler
  } //CallbackDispatcher
} //Steamworks
