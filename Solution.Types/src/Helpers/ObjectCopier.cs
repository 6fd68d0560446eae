/*
 * Copies member values from one object onto another by name through reflection. CopyObjectData
 * walks the target's members, skips excluded names and copies fields directly. Property values go
 * to CopyArray when both sides are arrays and to CopySingleData otherwise. Both helpers call back
 * into CopyObjectData for nested reference objects and array elements, so the copy descends
 * through the source object graph. A target member with no source member of the same name is left
 * unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using Solution.Types.Logger;

namespace Solution.Types.Helpers
{
    public class ObjectCopier
    {
        public static void CopyObjectData(Object source, Object target)
        {
            // Copies public instance members, with nothing excluded.
            CopyObjectData(source, target, String.Empty, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// excludedProperties is a comma-separated list of member names matched exactly. For
        /// example, "Id,Title" keeps the target's Id and Title, while "Id, Title" excludes Id and
        /// the name " Title" with its leading space, which no member has.
        /// </summary>
        public static void CopyObjectData(Object source, Object target, string excludedProperties, BindingFlags memberAccess)
        {
            string[] excluded = null;

            if (!String.IsNullOrEmpty(excludedProperties))
            {
                excluded = excludedProperties.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The target's members drive the loop, and methods, events and other member kinds
            // returned here fall through both branches below.
            MemberInfo[] miT = target.GetType().GetMembers(memberAccess);
            foreach (var memberInfo in miT)
            {
                string name = memberInfo.Name;

                if (String.IsNullOrEmpty(excludedProperties) || !excluded.Contains(name))
                {
                    if (memberInfo.MemberType == MemberTypes.Field)
                    {
                        // The source field is looked up with GetField's default public binding
                        // rather than memberAccess, so a non-public source field is not found even
                        // when memberAccess asks for non-public members.
                        FieldInfo fiS = source.GetType().GetField(name);
                        if (fiS != null)
                        {
                            object value = fiS.GetValue(source);
                            ((FieldInfo)memberInfo).SetValue(target, value);
                        }
                    }
                    else if (memberInfo.MemberType == MemberTypes.Property)
                    {
                        PropertyInfo piT = memberInfo as PropertyInfo;
                        PropertyInfo propS = source.GetType().GetProperty(name, memberAccess);
                        // Only properties that the target can set and the source can read are
                        // copied, so read-only target properties keep their values.
                        if (propS != null && (piT.CanWrite && propS.CanRead))
                        {
                            var targetValue = piT.GetValue(target, null);
                            var sourceValue = propS.GetValue(source, null);
                            // A null source value is not copied, so the target keeps whatever it
                            // held.
                            if (sourceValue != null)
                            {
                                if (propS.PropertyType.IsArray && piT.PropertyType.IsArray && sourceValue != null)
                                {
                                    CopyArray(source, target, memberAccess, piT, propS, sourceValue);
                                }
                                else
                                {
                                    CopySingleData(source, target, memberAccess, piT, propS, targetValue, sourceValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For reference types other than string, a null target value is replaced by a new instance
        /// from the parameterless constructor before data is copied into it, so those types need
        /// one.
        /// </summary>
        private static void CopySingleData(Object source, Object target, BindingFlags memberAccess, PropertyInfo piTarget,
                                           PropertyInfo sourceField, object targetValue, object sourceValue)
        {
            if (targetValue == null && !piTarget.PropertyType.IsValueType && piTarget.PropertyType != typeof(String))
            {
                if (piTarget.PropertyType.IsArray)
                {
                    targetValue = Activator.CreateInstance(piTarget.PropertyType.GetElementType());
                }
                else
                {
                    targetValue = Activator.CreateInstance(piTarget.PropertyType);
                }
            }
            if (!piTarget.PropertyType.IsValueType && piTarget.PropertyType != typeof(String))
            {
                // Lists are refilled with the source elements. Other reference types are deep copied
                // into the existing or new target instance, then assigned, so the target keeps its
                // own object graph.
                if (sourceValue is System.Collections.IList && targetValue is System.Collections.IList)
                {
                    var targetList = (System.Collections.IList)targetValue;
                    targetList.Clear();
                    foreach (var item in (System.Collections.IList)sourceValue)
                        targetList.Add(item);
                }
                else
                {
                    CopyObjectData(sourceValue, targetValue, "", memberAccess);
                }
                piTarget.SetValue(target, targetValue, null);
            }
            else
            {
                // When the full type names match, the value is read fresh from the source
                // property, which is the same value as sourceValue.
                if (piTarget.PropertyType.FullName == sourceField.PropertyType.FullName)
                {
                    var value = sourceField.GetValue(source, null);
                    piTarget.SetValue(target, value, null);
                }
                else
                {
                    // Values that the target type accepts, such as a nullable int for an int, are
                    // assigned. Other mismatched value types are not assigned.
                    if (piTarget.PropertyType.IsInstanceOfType(sourceValue))
                        piTarget.SetValue(target, sourceValue, null);
                }
            }
        }

        /// <summary>
        /// Value type and string elements are copied as they are. Other elements are replaced with
        /// a new instance of the target element type and filled member by member, so those element
        /// types need a parameterless constructor.
        /// </summary>
        private static void CopyArray(Object source, Object target, BindingFlags memberAccess, PropertyInfo piTarget,
                                      PropertyInfo sourceField, object sourceValue)
        {
            // The new array has the source's length and the target's element type; for example, a
            // source int[3] copied to an int[] property produces a fresh int[3].
            var arraySize = (int)sourceValue.GetType().InvokeMember("Length", BindingFlags.GetProperty,
                null, sourceValue, null);
            Array arr = Array.CreateInstance(piTarget.PropertyType.GetElementType(), arraySize);
            var arrayValue = (Array)sourceField.GetValue(source, null);

            for (int j = 0; j < arrayValue.Length; j++)
            {
                object value = arrayValue.GetValue(j);
                if (piTarget.PropertyType.GetElementType().IsValueType || piTarget.PropertyType.GetElementType() == typeof(String))
                {
                    arr.SetValue(value, j);
                    continue;
                }
                // Each element that is not a value type or string becomes a new target-typed
                // instance filled through CopyObjectData, so the target array shares no element
                // objects with the source.
                object newItem = Activator.CreateInstance(piTarget.PropertyType.GetElementType());
                CopyObjectData(value, newItem, "", memberAccess);
                arr.SetValue(newItem, j);
            }
            piTarget.SetValue(target, arr, null);
        }
    }
}
