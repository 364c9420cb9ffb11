/*
 * Resolves named values for template expressions by checking, in order: values stored with
 * PutValue, functions registered per key and source type, the scopes passed to the constructor,
 * and resource managers for names starting with "$ ". The lookup tables are created lazily by the
 * registration methods, so registration must happen before any lookup that depends on it. A
 * matched function is returned as the value itself, not as its result; the typed overloads wrap
 * callbacks so they unpack a FeStak holding the source and its arguments.
 */
using System.Linq;

namespace Briraria.Delo.Utils
{
    public class DataScope : IDataSource
    {
        public DataScope(params IDataSource[] previous)
        {
            _Previous = previous;
        }

        private readonly IDataSource[] _Previous;

        /// <summary>
        /// Holds values from PutValue and is created on first use; a later PutValue under the same
        /// name replaces the earlier value.
        /// </summary>
        private Dictionary<String, object> known;

        public bool TryGetValue(object source, string expression, out object value, params object[] args)
        {
            if (known != null && known.TryGetValue(expression, out value))
            {
                return true;
            }

            Func<object, object> func = null;
            if (Find(expression, source, out func))
            {
                // The value returned is the matched delegate itself, not a computed result.
                value = func;
                return true;
            }

            // Earlier scopes are asked in constructor order, null entries are skipped, and the
            // first one that answers wins.
            for (var i = 0; i < _Previous.Length; i++)
            {
                if (_Previous[i] != null && _Previous[i].TryGetValue(source, expression, out value))
                {
                    return true;
                }
            }

            if (_resources != null && expression.StartsWith("$ "))
            {
                foreach (var kp in _resources)
                {
                    if (expression.StartsWith(kp.Key))
                    {
                        // For a manager whose BaseName is App.Strings, the key is "$ App.Strings",
                        // and "$ App.Strings.Title" looks up Title after skipping the one
                        // separator character. A missing resource ends the lookup with false.
                        value = kp.Value.GetString(expression.Substring(kp.Key.Length + 1));
                        return value != null;
                    }
                }
            }

            value = null;
            return false;
        }

        public void PutValue(String propertyName, object value)
        {
            if (known == null)
            {
                known = new Dictionary<string, object>();
            }

            known[propertyName] = value;
        }

        /// <summary>
        /// Functions keyed by expression name, then by the source type they were registered for.
        /// </summary>
        Dictionary<String, Dictionary<Type, Func<object, object>>> _functions;

        Dictionary<String, System.Resources.ResourceManager> _resources;

        private bool Find(String key, object source, out Func<object, object> func)
        {
            func = null;
            Dictionary<Type, Func<object, object>> funcDict = null;

            if (_functions == null || !_functions.TryGetValue(key, out funcDict))
            {
                return false;
            }

            var fstak = source as FeStak;
            // A FeStak is matched by the type of the object it wraps; a null source, or a FeStak
            // without a source, is matched as object.
            Type sourceType = source == null
                ? typeof (object)
                : fstak == null ? source.GetType() : (fstak.Source == null ? typeof (object) : fstak.Source.GetType());

            var srcType = sourceType;
            // Walks up the base-class chain, so a function registered for a base type also serves
            // derived types.
            while (sourceType != null && !funcDict.TryGetValue(sourceType, out func))
            {
                // ищем по базовым классам
                sourceType = sourceType.BaseType;
            }

            if (func == null)
            {
                Type[] intf = null;
                // Interface keys are tried only when no class in the chain matched. The source's
                // interfaces are fetched once, on the first such key, and the first registered
                // interface it implements wins.
                var types = funcDict.Keys.Where((k) => k.IsInterface);
                foreach (var type in types)
                {
                    if (intf == null)
                    {
                        intf = srcType.FindInterfaces((a, b) => true, null);
                    }

                    if (intf.Length == 0)
                    {
                        break;
                    }
                    if (intf.Contains(type))
                    {
                        func = funcDict[type];
                        break;
                    }
                }
            }
            return func != null;
        }

        public void RegisterFunc(String key, Type sourceType, Func<object, object> func)
        {
            if (_functions == null)
            {
                _functions = new Dictionary<String, Dictionary<Type, Func<object, object>>>();
            }

            Dictionary<Type, Func<object, object>> funcDict;

            if (!_functions.TryGetValue(key, out funcDict))
            {
                funcDict = new Dictionary<Type, Func<object, object>>();
                _functions[key] = funcDict;
            }
            // Registering the same key and type again replaces the previous function.
            funcDict[sourceType] = func;
        }

        public void RegisterFunc<T>(String key, Func<T, object> func)
        {
            RegisterFunc(key, typeof(T), (a) => func((T)a));
        }

        public void RegisterFunc<T, TA1>(String key, Func<T, TA1, object> func)
        {
            RegisterFunc(key, typeof(T), (a) => {
                var fstak = ((FeStak)a);
                // Multi-argument functions expect a FeStak: its Source becomes the first
                // parameter, and its Args are converted in order with Convert.ChangeType.
                return func((T)fstak.Source, (TA1)Convert.ChangeType(fstak.Args[0], typeof(TA1)));
            });
        }

        public void RegisterFunc<T, TA1, TA2>(String key, Func<T, TA1, TA2, object> func)
        {
            RegisterFunc(key, typeof(T), (a) => {
                var fstak = ((FeStak)a);
                return func((T)fstak.Source, Cast<TA1>(fstak.Args[0]), Cast<TA2>(fstak.Args[1]));
            });
        }

        T Cast<T>(object arg)
        {
            return (T)(arg is T ? arg : Convert.ChangeType(arg, typeof(T)));
        }

        public void RegisterFunc<T, TA1, TA2, TA3>(String key, Func<T, TA1, TA2, TA3, object> func)
        {
            RegisterFunc(key, typeof(T), (a) => {
                var fstak = ((FeStak)a);
                return func((T)fstak.Source, (TA1)Convert.ChangeType(fstak.Args[0], typeof(TA1)),
                             (TA2)Convert.ChangeType(fstak.Args[1], typeof(TA2)),
                             (TA3)Convert.ChangeType(fstak.Args[2], typeof(TA3)));
            });
        }

        public void RegisterExtension<T>(String key, Func<T, Func<object, object>, object> func)
        {
            RegisterFunc(key, typeof(T), (a) => {
                var st = ((FeStak)a);
                // Wraps the first argument in braces and evaluates it with
                // FormatExpression.Calculate for each item passed to the lambda, along with this
                // FeStak, and takes element 0 of the result.
                var exp = "{" + (string)st.Args[0] + "}";
                Func<object, object> lambda = b => FormatExpression.Calculate(b, exp, st)[0];
                return func((T)st.Source, lambda);
            });
        }

        public void RegisterResource(System.Resources.ResourceManager resourceManager)
        {
            if (_resources == null)
            {
                _resources = new Dictionary<string, System.Resources.ResourceManager>();
            }

            _resources["$ " + resourceManager.BaseName] = resourceManager;
        }
    }
}
