/*
 * Compares two objects member by member through reflection, and supplies fixed lists of culture
 * names grouped by region. CompareHelper.AreEqual runs a property pass and then a public field
 * pass, and the knowledge classes' Equals methods delegate to it. LanguageRegionHelper builds its
 * answers from six private arrays. GetWorldLanguages merges them into a cached array for each
 * form, GetTerraLanguages derives its list from the two-letter array, and GetLanguagesForRegion
 * picks one array by RegionEnum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using WelbeLio.Localization;

namespace Solution.Types.Helpers
{
    public class CompareHelper
    {
        /// <summary>
        /// Only the public members of the compile-time type T are read, including inherited ones,
        /// so calling this through a base-typed reference skips members declared on subclasses.
        /// Both passes must succeed, and each stops at its first difference.
        /// </summary>
        public static bool AreEqual<T>(T x, T y)
        {
            return ArePropertiesEqual<T>(x, y) && AreFieldsEqual<T>(x, y);
        }

        /// <summary>
        /// IComparable values are compared with CompareTo, so equal strings or numbers pass.
        /// Enumerable values that are not IComparable, such as List&lt;string&gt;, are compared as
        /// collections. A value that is neither only makes the result false when x's value is null
        /// and y's is not.
        /// </summary>
        private static bool ArePropertiesEqual<T>(T x, T y)
        {
            Type type = typeof(T);
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo info in properties) 
            {
                var xValue = info.GetValue(x, null) as IComparable;
                var yValue = info.GetValue(y, null);

                // CreateDate will have a difference in value so ignore it
                if (!info.Name.Contains("CreateDate"))
                {
                    // Strings are IComparable, so xValue is non-null for them and they skip this
                    // collection branch even though string is enumerable.
                    if (xValue == null && typeof(IEnumerable).IsAssignableFrom(info.PropertyType))
                    {
                        var xEnumerable = info.GetValue(x, null);
                        if (xEnumerable == null && yValue != null || xEnumerable != null && yValue == null)
                        {
                            return false;
                        }

                        if (xEnumerable != null && yValue != null)
                        {
                            var xTypes = ((IEnumerable)xEnumerable).Cast<object>();
                            var yTypes = ((IEnumerable)yValue).Cast<object>();
                            // Both sides are materialized once, so Count, First and Contains below
                            // do not re-enumerate a lazy sequence.
                            var xList = xTypes as IList<object> ?? xTypes.ToList();
                            var yList = yTypes as IList<object> ?? yTypes.ToList();
                            if (xList.Count() != yList.Count())
                            {
                                return false;
                            }
                            if (xList.Count == 0)
                            {
                                // both items have 0 values then they are the same in this context
                                continue;
                            }

                            // Element types are judged by the first element of each side only; for
                            // example, a List<object> whose first item is an int on one side and a
                            // string on the other counts as a difference.
                            Type xType = xList.First().GetType();
                            var yType = yList.First().GetType();
                            if (xType != yType)
                            {
                                return false;
                            }

                            // Every x element must be found in y using the elements'
                            // Equals(object), and order does not matter, so [1, 2] against [2, 1]
                            // passes.
                            if (xList.Any(itemX => !yList.Contains(itemX)))
                            {
                                return false;
                            }
                        }
                    }

                    // When x is null but y is not, the values differ.
                    if (xValue != null || yValue != null)
                    {
                        // ReSharper disable PossibleNullReferenceException
                        if (xValue != null)
                        {
                            // A null y value gives a non-zero CompareTo result for built-in
                            // comparable types such as string and int, so it counts as a
                            // difference.
                            int equalsValue = xValue.CompareTo(yValue);
                            if (equalsValue != 0)
                            {
                                return false;
                            }
                        }
                        else if (info.GetValue(x, null) == null)
                        {
                            return false;
                        }
                        // ReSharper restore PossibleNullReferenceException
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Follows the same rule as the property pass but over public fields, without the
        /// CreateDate or collection handling. A field only decides the result when x's value is
        /// IComparable, so a null or non-comparable x value passes whatever y holds.
        /// </summary>
        private static bool AreFieldsEqual<T>(T x, T y)
        {
            Type type = typeof(T);
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo info in fields)
            {
                var xValue = info.GetValue(x) as IComparable;
                var yValue = info.GetValue(y);

                if (xValue != null || yValue != null)
                {
                    // ReSharper disable PossibleNullReferenceException
                    if (xValue != null)
                    {
                        int equalsValue = xValue.CompareTo(yValue);
                        if (equalsValue != 0)
                        {
                            return false;
                        }
                    }
                    // ReSharper restore PossibleNullReferenceException
                }
            }
            return true;
        }
    }


    public class LanguageRegionHelper
    {
        /// <summary>
        /// Each region array lists culture names in language-COUNTRY form, and some names appear in
        /// more than one region, such as fr-FR and tr-TR in both EU and AP.
        /// </summary>
        private static readonly string[] EuLanguages = { 
                                                        "bg-BG", 
                                                        "cs-CZ", 
                                                        "de-DE", 
                                                        "el-GR", 
                                                        "en-GB", 
                                                        "es-ES", 
                                                        "fr-FR", 
                                                        "hu-HU", 
                                                        "it-IT", 
                                                        "nl-NL", 
                                                        "pl-PL", 
                                                        "ro-RO", 
                                                        "ru-RU", 
                                                        "sk-SK", 
                                                        "tr-TR" 
                                                       };

        private static readonly string[] ApLanguages = { 
                                                        "en-US", 
                                                        "fr-FR", 
                                                        "ko-KR", 
                                                        "th-TH", 
                                                        "tr-TR", 
                                                        "zh-CN", 
                                                        "zh-TW"
                                                       };

        private static readonly string[] CnLanguages = { 
                                                        "zh-CN" 
                                                       };

        private static readonly string[] JpLanguages = { 
                                                        "ja-JP" 
                                                       };

        private static readonly string[] UsLanguages = { 
                                                        "en-CA", 
                                                        "en-US", 
                                                        "es-MX", 
                                                        "fr-CA", 
                                                        "pt-BR" 
                                                       };

        private static readonly string[] DefaultLanguages = { 
                                                        "en-US"
                                                        };

        /// <summary>
        /// These hold the cached results of GetWorldLanguages, one per form, and stay null until
        /// first built.
        /// </summary>
        private static string[] _worldLanguages;
        private static string[] _twoLetterWorldLanguages;
        /// <summary>
        /// Each form is cached separately on the first call that asks for it. Concurrent
        /// first calls may each build the list.
        /// </summary>
        public static string[] GetWorldLanguages(bool twoLetterLanguageOnly =false)
        {
            // The check uses the cache for the requested form, so a cached full list does not
            // satisfy a two-letter request, or the reverse.
            if (null == (twoLetterLanguageOnly ? _twoLetterWorldLanguages : _worldLanguages))
            {
                var returnList = new List<string>();

                // Regions are appended in the order AP, CN, default, EU, JP, US, and Distinct
                // keeps the first occurrence, so the result starts en-US, fr-FR, ko-KR. Two-letter
                // mode keeps the first two characters, which collapses zh-CN and zh-TW into zh.
                // The full form yields 25 names and the two-letter form 20.
                returnList.AddRange(ApLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));
                returnList.AddRange(CnLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));
                returnList.AddRange(DefaultLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));
                returnList.AddRange(EuLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));
                returnList.AddRange(JpLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));
                returnList.AddRange(UsLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l));

                var languages = returnList.Distinct().ToArray();
                if (twoLetterLanguageOnly)
                {
                    _twoLetterWorldLanguages = languages;
                }
                else
                {
                    _worldLanguages = languages;
                }
            }

            // The cached array itself is returned, so a caller that changes its elements changes
            // what every later call sees.
            return twoLetterLanguageOnly ? _twoLetterWorldLanguages : _worldLanguages;
        }

        public static string[] GetTerraLanguages()
        {
            // This relies on the two-letter codes, so zh is replaced below.
            List<string> terraLanguages = GetWorldLanguages(true).ToList();
            // ToList copied the 20 cached two-letter codes, so removing zh here and appending
            // zh-cn and zh-tw in lower case at the end leaves the cache untouched and gives 21
            // entries.
            terraLanguages = terraLanguages.Where(l => l != "zh").ToList();
            terraLanguages.Add("zh-cn");
            terraLanguages.Add("zh-tw");

            return terraLanguages.ToArray();
        }

        /// <summary>
        /// A new array is built on each call, and any RegionEnum value without its own case falls
        /// back to en-US. No Distinct is applied, so the two-letter form can repeat codes: AP gives
        /// en, fr, ko, th, tr, zh, zh.
        /// </summary>
        public static string[] GetLanguagesForRegion(RegionEnum region, bool twoLetterLanguageOnly=false)
        {
            switch (region)
            {
                case RegionEnum.AP:
                    return ApLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0,2) : l).ToArray();
                case RegionEnum.CN:
                    return CnLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l).ToArray();
                case RegionEnum.EU:
                    return EuLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l).ToArray();
                case RegionEnum.JP:
                    return JpLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l).ToArray();
                case RegionEnum.US:
                    return UsLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l).ToArray();
                default:
                    return DefaultLanguages.Select(l => twoLetterLanguageOnly == true ? l.Substring(0, 2) : l).ToArray();
            }
        }
    }


}
