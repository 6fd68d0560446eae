using System;
using System.Runtime.Serialization;

namespace Solution.Types.CommandXME
{
    /// <summary>
    /// Lets the binary formatter build only the types a ScriptExecutionPayload or another of the
    /// project's binary files is made of: types in Solution.* namespaces, primitives, enums,
    /// strings, dates and generic collections of these.
    /// </summary>
    public sealed class PayloadBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type is not permitted in payload: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType)
            {
                foreach (var arg in type.GetGenericArguments())
                {
                    if (!IsAllowed(arg))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>))
                return true;
            var ns = type.Namespace ?? string.Empty;
            return ns.StartsWith("Solution.", StringComparison.Ordinal) ||
                   ns == "System.Collections.Generic" || ns == "System.Collections";
        }
    }
}
