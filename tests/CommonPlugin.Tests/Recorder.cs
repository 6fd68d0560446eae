/*
 * A RealProxy that stands in for interface T and writes every call made through Instance into
 * Calls, as its method name followed by its input arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CommonPlugin.Tests
{
    /// <summary>
    /// Any interface whose calls are only written down; a bool call answers the given value, any
    /// other the default.
    /// </summary>
    internal class Recorder<T> : RealProxy
    {
        public readonly List<object[]> Calls = new List<object[]>();

        private readonly bool _answer;

        public Recorder(bool answer = true) : base(typeof(T)) { _answer = answer; }

        public T Instance { get { return (T)GetTransparentProxy(); } }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = new List<object> { call.MethodName };
            args.AddRange(call.InArgs);
            Calls.Add(args.ToArray());
            Type returns = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            // Bool methods get _answer, other value types a default instance such as 0 for int,
            // and void and reference types null; void is tested apart because reflection counts it
            // as a value type.
            object value = returns == typeof(bool) ? (object)_answer : returns.IsValueType && returns != typeof(void) ? Activator.CreateInstance(returns) : null;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
