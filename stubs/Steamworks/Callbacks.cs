// Stand-in for Steamworks.NET (Callback<T>, CallResult<T>, SteamAPICall_t): callbacks and call
// results are queued by the stand-in client and delivered by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Steamworks {
  public struct SteamAPICall_t {
    public ulong m_SteamAPICall;

    public SteamAPICall_t(ulong value) {
      m_SteamAPICall = value;
    }
  }

  /// <summary>
  /// A handler registered for every callback of type T.
  /// </summary>
  public sealed class Callback<T> where T : struct {
    public delegate void DispatchDelegate(T param);

    private DispatchDelegate m_Func;

    private Callback(DispatchDelegate func) {
      m_Func = func;
    }

    public static Callback<T> Create(DispatchDelegate func) {
      Callback<T> callback = new Callback<T>(func);
      CallbackQueue.Register(typeof(T), callback);
      return callback;
    }

    internal void Invoke(object param) {
      m_Func((T)param);
    }
  }

  /// <summary>
  /// A handler waiting for the result of one asynchronous call, set again for each call.
  /// </summary>
  public sealed class CallResult<T> where T : struct {
    public delegate void APIDispatchDelegate(T param, bool bIOFailure);

    private APIDispatchDelegate m_Func;
    private ulong m_hAPICall;

    private CallResult(APIDispatchDelegate func) {
      m_Func = func;
    }

    public static CallResult<T> Create(APIDispatchDelegate func = null) {
      return new CallResult<T>(func);
    }

    /// <summary>
    /// Waits for the result of hAPICall; an earlier call still pending is no longer waited for.
    /// </summary>
    public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) {
      if (func != null)
        m_Func = func;
      CallbackQueue.Unwait(m_hAPICall);
      m_hAPICall = hAPICall.m_SteamAPICall;
      CallbackQueue.Wait(m_hAPICall, this);
    }

    internal void Invoke(object param) {
      m_hAPICall = 0;
      if (m_Func != null)
        m_Func((T)param, false);
    }
  }

  /// <summary>
  /// The stand-in client's pending callbacks and call results.
  /// </summary>
  internal static class CallbackQueue {
    private struct Pending {
      public object Data;
      public ulong Call;      // 0 for a callback, the call handle for a call result
    }

    private static readonly List<Pending> s_Pending = new List<Pending>();
    private static readonly Dictionary<Type, List<object>> s_Callbacks = new Dictionary<Type, List<object>>();
    private static readonly Dictionary<ulong, object> s_CallResults = new Dictionary<ulong, object>();
    private static ulong s_LastCall;
    private static MethodInfo s_ExceptionHandler;

    internal static void Register(Type type, object callback) {
      List<object> list;
      if (!s_Callbacks.TryGetValue(type, out list))
        s_Callbacks[type] = list = new List<object>();
      list.Add(callback);
    }

    internal static void Wait(ulong call, object callResult) {
      if (call != 0)
        s_CallResults[call] = callResult;
    }

    internal static void Unwait(ulong call) {
      s_CallResults.Remove(call);
    }

    /// <summary>
    /// Queues a callback for every handler registered for its type.
    /// </summary>
    internal static void Post<T>(T data) where T : struct {
      s_Pending.Add(new Pending { Data = data });
    }

    /// <summary>
    /// Starts an asynchronous call whose result is delivered on the next RunCallbacks.
    /// </summary>
    internal static SteamAPICall_t PostCall<T>(T result) where T : struct {
      s_Pending.Add(new Pending { Data = result, Call = ++s_LastCall });
      return new SteamAPICall_t(s_LastCall);
    }

    internal static void Dispatch() {
      // Items queued by the handlers themselves wait for the next call.
      Pending[] pending = s_Pending.ToArray();
      s_Pending.Clear();
      foreach (Pending item in pending) {
        if (item.Call != 0) {
          object callResult;
          if (s_CallResults.TryGetValue(item.Call, out callResult)) {
            s_CallResults.Remove(item.Call);
            Run(callResult, item.Data);
          }
          continue;
        }
        List<object> list;
        if (s_Callbacks.TryGetValue(item.Data.GetType(), out list)) {
          foreach (object callback in list.ToArray())
            Run(callback, item.Data);
        }
      }
    }

    internal static void Clear() {
      s_Pending.Clear();
      s_CallResults.Clear();
    }

    private static void Run(object handler, object data) {
      try {
        handler.GetType().GetMethod("Invoke", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, new object[] { data });
      } catch (TargetInvocationException e) {
        HandleException(e.InnerException);
      }
    }

    /// <summary>
    /// As in Steamworks.NET, an exception thrown by a handler goes to
    /// Steamworks.CallbackDispatcher.ExceptionHandler, which the game defines itself.
    /// </summary>
    private static void HandleException(Exception e) {
      if (s_ExceptionHandler == null) {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
          Type type = assembly.GetType("Steamworks.CallbackDispatcher");
          if (type != null) {
            s_ExceptionHandler = type.GetMethod("ExceptionHandler", BindingFlags.Static | BindingFlags.Public);
            break;
          }
        }
      }
      if (s_ExceptionHandler != null)
        s_ExceptionHandler.Invoke(null, new object[] { e });
    }
  }
}
