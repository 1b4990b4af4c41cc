// Stand-in for GTA IV and its .NET ScriptHook: native calls, recorded and answered from a table.
using System;
using System.Collections.Generic;

namespace GTA.Native
{
    public static class Function
    {
        public class NativeCall
        {
            public string Name;
            public object[] Args;
        }

        /// <summary>Every call, in order, with its arguments.</summary>
        public static List<NativeCall> Calls { get; } = new List<NativeCall>();
        /// <summary>The host side's answers per native name, as functions of the arguments.</summary>
        public static Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();

        internal static void Reset()
        {
            Calls.Clear();
            Answers.Clear();
        }

        public static void Call(string name, params object[] args)
        {
            Call<object>(name, args);
        }

        public static T Call<T>(string name, params object[] args)
        {
            Calls.Add(new NativeCall { Name = name, Args = args });
            Func<object[], object> answer;
            if (Answers.TryGetValue(name, out answer))
            {
                object value = answer(args);
                return value is T || typeof(T) == typeof(object) ? (T)value : (T)Convert.ChangeType(value, typeof(T));
            }
            // A quiet world: nothing has happened yet ("never" for the time-since natives).
            return name.StartsWith("GET_TIME_SINCE_") ? (T)(object)(-1) : default(T);
        }
    }
}
