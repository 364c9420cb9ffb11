/*
 * Renders template strings in which brace-delimited placeholders are resolved against a source
 * object and a chain of data scopes. Parse splits a template into a composite format string with
 * numbered slots and a list of Lexem chains, one per slot, and Mount caches that result per
 * template text. Eval walks each chain through CalcPath, which resolves properties, registered
 * functions, formats, case switches and drills into nested templates. AdjustRelatedItems then
 * post-processes label values before string.Format fills the slots. Names are looked up in the
 * instance's local scope, then its parse-time $ assignments, then the caller's external scope, and
 * finally the static global scope that the static constructor seeds.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using Newtonsoft.Json;

namespace Briraria.Delo.Utils
{
    public class FormatExpression
    {
        /// <summary>
        /// One chain per placeholder; the chain at index n fills the slot {n} in _Format, so the
        /// two must be built together.
        /// </summary>
        readonly List<Lexem> _Lexems;
        /// <summary>
        /// Composite format string: literal text with braces doubled, and each placeholder replaced
        /// by its lexem index.
        /// </summary>
        private string _Format;
        /// <summary>
        /// Holds the $name=value assignments written in the template itself; every user of the
        /// cached parse shares it.
        /// </summary>
        private DataScope _ParseScope;
        /// <summary>
        /// Created lazily by LocalScope. The public constructor does not copy it, so values put
        /// here stay with one instance even though the lexems come from the shared cache.
        /// </summary>
        private DataScope _LocalScope;
        private static DataScope _globalScope;
        /// <summary>
        /// Parse cache keyed by the exact template text. Mount fills it, and Fexp, drills and
        /// switches reuse it for nested templates.
        /// </summary>
        static ConcurrentDictionary<string, FormatExpression> _known;

        /// <summary>
        /// Registers the built-in functions in the global scope under the normalized keys ParseFunc
        /// produces, so a template call is found by its name and argument count.
        /// </summary>
        static FormatExpression()
        {
            _known = new ConcurrentDictionary<string, FormatExpression>();

            // Where keeps the items for which Condition reports true on the evaluated expression,
            // and materializes the result as an array.
            GlobalScope.RegisterExtension<IEnumerable>
                ("Where(,)"
                , (source, exp) => source.OfType<object>().Where(item => Condition(item, exp)).ToArray());

            // Select projects each item and drops null projections.
            GlobalScope.RegisterExtension<IEnumerable>
                ("Select(,)"
                , (source, exp) => source
                    .OfType<object>()
                    .Select(item => exp(item))
                    .Where(o => o != null)
                    .ToArray());
            GlobalScope.RegisterFunc<IEnumerable>
                ("First()"
                , source => source.OfType<object>().FirstOrDefault(item => item != null));
            // First(,) reads the collection from key "0" and the condition text from key "1" of
            // the argument stack, and returns null when either is absent. The condition is wrapped
            // in braces and evaluated per item; for example {Items.First(Active)} tests each
            // item's Active value and returns the first truthy one.
            GlobalScope.RegisterFunc
                ("First(,)"
                , typeof(IEnumerable)
                , source =>
                {
                    IDataSource st = (IDataSource)source;
                    object local;
                    if (!st.TryGetValue(null, "0", out local)) return null;
                    object p;
                    if (!st.TryGetValue(null, "1", out p)) return null;
                    string sp = "{" + (string)p + "}";
                    return ((IEnumerable)local).OfType<object>().FirstOrDefault(i => Condition(i, a => Calculate(a, sp, st)[0]));
                    
                });
            // Sum(,) evaluates the braced expression for each item and adds the results. Each
            // value must be a boxed int for the cast to succeed.
            GlobalScope.RegisterFunc
                ("Sum(,)"
                , typeof(IEnumerable)
                , source =>
                {
                    IDataSource st = (IDataSource)source;
                    object local;
                    if (!st.TryGetValue(null, "0", out local)) return null;
                    object p;
                    if (!st.TryGetValue(null, "1", out p)) return null;
                    string sp = "{" + (string)p + "}";
                    return ((IEnumerable)local).OfType<object>().Sum(i => (int)Calculate(i, sp, st)[0]);
                });
            GlobalScope.RegisterFunc<IEnumerable>
                ("ToArray()", source => source.OfType<object>().ToArray());
            GlobalScope.RegisterFunc<string>
                ("HtmlEncode()", source => System.Web.HttpUtility.HtmlEncode(source));
            GlobalScope.RegisterFunc<string>
                ("HtmlAttributeEncode()", source => System.Web.HttpUtility.HtmlAttributeEncode(source));
            GlobalScope.RegisterFunc<string>
                ("UrlEncode()", source => System.Web.HttpUtility.UrlEncode(source));
            // nvl returns the second argument when the value is null or only whitespace, and
            // otherwise returns the value unchanged.
            GlobalScope.RegisterFunc<object, object>
                ("nvl(,)", (source, def) => source == null || source.ToString().Trim() == "" ? def : source);
            // br yields a Delimeter marker. DoDrill looks for br(,) as the first or last
            // placeholder of a drill template, to prefix items or to separate them.
            GlobalScope.RegisterFunc<object, string>
               ("br(,)", (source, delimeter) => new Delimeter { Value = delimeter });
            // label and after yield RelatedItem markers, with Direction -1 for after.
            // AdjustRelatedItems later decides whether they are skipped, and the $-suffixed forms
            // are also rendered through a $...template value.
            GlobalScope.RegisterFunc<object, string>
               ("label(,)", (source, value) => new RelatedItem { Value = value });
            GlobalScope.RegisterFunc<object, string>
               ("label$(,)", (source, value) => new RelatedItem { Value = value });
            GlobalScope.RegisterFunc<object, string>
               ("after(,)", (source, value) => new RelatedItem { Value = value, Direction = -1 });
            GlobalScope.RegisterFunc<object, string>
               ("after$(,)", (source, value) => new RelatedItem { Value = value, Direction = -1 });

            // Fexp(,) wraps its first argument in braces and renders it as a placeholder against
            // the current source and external scope.
            GlobalScope.RegisterFunc<object>
               ("Fexp(,)", (a) =>
               {
                   FeStak st = (FeStak)a;
                   return new eString(Mount("{" + ((string)st.Args[0]) + "}").Eval(st.Source, st.ExternalScope));
               });
            // Fexp(,,) builds a fresh scope in which "0" is the current source and "1", "2" and so
            // on are the remaining arguments. The braced first argument can therefore refer to
            // them as {0}, {1} and so on.
            GlobalScope.RegisterFunc<object>
               ("Fexp(,,)", (a) =>
               {
                   FeStak st = (FeStak)a;
                   DataScope scope = new DataScope(st);
                   scope.PutValue("0", st.Source);
                   for (int i = 1; i < st.Args.Length; i++)
                       scope.PutValue(i.ToString(), st.Args[i]);
                   return new eString(Mount("{" + ((string)st.Args[0]) + "}").Eval(st.Source, scope));
               });
            GlobalScope.RegisterFunc<object>
               ("newguid()", (a) => Guid.NewGuid());
            GlobalScope.RegisterFunc<object>
               ("random()", (a) => RandomNumberGenerator.GetInt32(0, int.MaxValue));
            GlobalScope.RegisterFunc<object>
               ("now()", (a) => DateTime.Now);
            // ElementAt(,) parses the index from the text of the second argument. A non-numeric
            // index, or one outside the collection, gives null.
            GlobalScope.RegisterFunc
                ("ElementAt(,)"
                , typeof(IEnumerable)
                , source =>
                {
                    IDataSource st = (IDataSource)source;
                    object local, id;
                    if (!st.TryGetValue(null, "0", out local) || !st.TryGetValue(null, "1", out id))
                        return null;
                    int nId;
                    if (!int.TryParse(id.ToString(), out nId))
                        return null;
                    return ((IEnumerable)local).Cast<object>().ElementAtOrDefault(nId);
                });
            // Last(,) mirrors First(,) but returns the last item whose braced condition is truthy.
            GlobalScope.RegisterFunc
                ("Last(,)"
                , typeof(IEnumerable)
                , source =>
                {
                    IDataSource st = (IDataSource)source;
                    object local;
                    if (!st.TryGetValue(null, "0", out local)) return null;
                    object p;
                    if (!st.TryGetValue(null, "1", out p)) return null;
                    string sp = "{" + (string)p + "}";
                    return ((IEnumerable)local).OfType<object>().LastOrDefault(i => Condition(i, a => Calculate(a, sp, st)[0]));

                });
        }

        /// <summary>
        /// Used only by Parse; the instance starts with an empty lexem list.
        /// </summary>
        FormatExpression()
        {
            _Lexems = new List<Lexem>();
        }

        /// <summary>
        /// Copies the parsed parts from the cached instance, so this object shares its lexems and
        /// parse scope but gets its own local scope.
        /// </summary>
        public FormatExpression(string expression)
        {
            var f = Mount(expression);
            _Format = f._Format;
            _Lexems = f._Lexems;
            _ParseScope = f._ParseScope;
        }

        /// <summary>
        /// Returns this, so several values can be chained before Eval.
        /// </summary>
        public FormatExpression PutValue(string key, object value)
        {
            LocalScope.PutValue(key, value);
            return this;
        }
        public DataScope LocalScope
        {
            get
            {
                if (_LocalScope == null) _LocalScope = new DataScope();
                return _LocalScope;
            }
        }
        /// <summary>
        /// Returns the index of the first character from wanted that sits at brace depth zero at or
        /// after start, or -1. Nested {...} raise the depth, and quoted literals {'...'} are
        /// skipped whole, with '' as an escaped quote. For example, searching "a{b:c}:d" from 0 for
        /// ':' returns 6, because the colon inside the braces is at depth one.
        /// </summary>
        private static int FindNext(string expression, int start, params char[] wanted)
        {
            int level = 0;
            int i = start - 1;
            int n = expression.Length - 1;
            // Starting right after an opening "{'" means the search begins inside a string literal.
            bool inquote = i >= 0 && expression[i] == '{' && expression[i + 1] == '\'';
            if (inquote)
                i += 1;

            while (i < n)
            {
                i++;

                if (inquote)
                {
                    if (expression[i] != '\'') continue;

                    // Inside a literal, a quote must either be doubled or be followed directly by
                    // the closing brace; anything else throws.
                    if (i < n && expression[i + 1] == '\'')
                        i += 1;
                    else if (i < n && expression[i + 1] == '}') 
                        inquote = false;
                    else throw new Exception("FormatExpression: invalid string literal " + expression);
                }
                // An opening brace counts toward the depth even when it starts a literal, so the
                // literal's closing brace brings the depth back down.
                if (expression[i] == '{')
                {
                    if ((i < n) && (expression[i + 1] == '\''))
                    {
                        inquote = true;
                        i += 1;
                    }
                    level++;
                }
                else
                {
                    // The wanted check comes before the decrement, so a closing brace is found
                    // only at depth zero. This is how Parse locates the end of a placeholder.
                    if(level == 0 && wanted.Contains(expression[i]))
                        return i;
                    if(expression[i] == '}') 
                        level--;
                }
            }
            return -1;
        }
        /// <summary>
        /// Splits the template into literal text and placeholders. For "Hello {Name}!", _Format
        /// becomes "Hello {0}!" and one lexem with Column "Name" is added. Text before the first
        /// brace and between placeholders is copied verbatim.
        /// </summary>
        private static FormatExpression Parse(string expression)
        {
            var result = new FormatExpression();
            int start = expression.IndexOf('{', 0);

            // A template without braces is all literal, and _Format keeps it as it is.
            if (start == -1)
            {
                result._Format = expression;
                return result;
            }

            result._Format = expression.Substring(0, Math.Max(start, 0));

            while (start != -1)
            {
                int end = FindNext(expression, start + 1, '}');
                if (end == -1)
                {
                    throw new Exception("wrong format string after " + expression.Substring(start, Math.Min(expression.Length - start, 20)));
                }

                var lexem = expression.Substring(start + 1, end - start - 1);
                // A quoted lexem is literal text. The quotes are stripped, '' becomes ', and
                // braces are doubled so string.Format prints them; for example {'a{b}'} adds
                // a{{b}} to _Format.
                if (lexem.Length > 0 && lexem[0] == '\'')
                {
                    // pure text
                    result._Format += lexem.Substring(1, lexem.Length - 2).Replace("''", "'").Replace("{", "{{").Replace("}", "}}");
                }
                else
                {
                    // test for parsing scope
                    int columnEnd = FindNext(lexem, 0, ':', '?', '>');
                    // A lexem such as {$sep=, } is a parse-time assignment rather than a
                    // placeholder. The text before '=' (including the $) becomes the key and the
                    // rest becomes the value in _ParseScope, and no slot is emitted. The guard
                    // keeps the '=' of a following '=>' drill from being taken as an assignment.
                    if (lexem.Length > 0 && lexem[0] == '$' && FindNext(lexem, 0, '=') is int eqpos && eqpos > -1 && (columnEnd == -1 || eqpos < columnEnd && (eqpos != columnEnd - 1 || lexem[columnEnd] != '>')))
                    {
                        result._ParseScope = result._ParseScope ?? new DataScope();
                        result._ParseScope.PutValue(lexem.Substring(0, eqpos), lexem.Substring(eqpos + 1));
                        start = expression.IndexOf('{', end + 1);
                        result._Format += (start != -1) ? expression.Substring(end + 1, start - end - 1) : expression.Substring(end + 1);
                        continue;
                    }

                    // The slot number is the lexem's index, taken before the add.
                    var lexEx = result._Lexems.Count;
                    var lex = new Lexem();
                    result._Lexems.Add(lex);
                    // For example, {Date:d} gives Format, {State?...} gives Case and
                    // {Items=>{Name}} gives Drill; a bare path stays Property.
                    Oper o =
                        columnEnd == -1
                        ? Oper.Property
                        : lexem[columnEnd] == ':'
                        ? Oper.Format
                        : lexem[columnEnd] == '?'
                        ? Oper.Case
                        : (columnEnd > 0 && lexem[columnEnd - 1] == '=' && lexem[columnEnd] == '>')
                        ? Oper.Drill
                        : Oper.Property;

                    // For Drill, the '=' of '=>' is cut off together with the path text.
                    lex.Column = (columnEnd == -1) ? lexem : lexem.Substring(0, columnEnd - (o == Oper.Drill ? 1 : 0));
                    // ParsePath may turn the lexem into a chain, so the operator is attached to
                    // its last part.
                    ParsePath(lex);

                    lex = lex.LastPart;
                    var def = lexem.Substring(columnEnd + 1);
                    // Format, Case and Drill each get an extra empty link at the end of the path
                    // to carry the operator.
                    if (o != Oper.Property)
                        lex = (lex.NextPathPart = new Lexem { Column = "" });

                    lex.Oper = o;
                    switch (o)
                    {
                        case Oper.Format:
                            // A bare format such as dd.MM is wrapped as {0:dd.MM}. A text that
                            // already contains {0 is used whole as a composite format.
                            lex.Column = def.Contains("{0") ? def : "{0:" + def + "}";
                            break;
                        case Oper.Case:
                            lex.Cases = ParseSwitch(def);
                            break;
                        case Oper.Drill:
                            lex.Column = def;
                            break;
                    }
                    // Produces "{n}" for slot n.
                    result._Format += string.Format("{{{0}}}", lexEx);
                }

                start = expression.IndexOf('{', end + 1);
                result._Format += (start != -1) ? expression.Substring(end + 1, start - end - 1) : expression.Substring(end + 1);
            }
            return result;
        }
        /// <summary>
        /// Splits a path at dots outside braces into a chain of lexems, recursing on the remainder,
        /// and marks each part that ends in ')' as a function call. A lone "." is kept whole and
        /// means the source itself.
        /// </summary>
        private static void ParsePath(Lexem lex)
        {
            if (lex.Column == ".")
                return;

            var pos = FindNext(lex.Column, 0, '.');
            if (pos != -1)
            {
                lex.NextPathPart = new Lexem { Column = lex.Column.Substring(pos + 1) };
                lex.Column = lex.Column.Substring(0, pos);
                ParsePath(lex.NextPathPart);
            }

            ParseFunc(lex);
        }
        /// <summary>
        /// Rewrites a call to its registry key. Column keeps the name and gains one comma per
        /// argument, while the argument texts go to Arguments. For Fexp(a,b) the key becomes
        /// "Fexp(,,)" with arguments a and b; an empty call such as now() stays unchanged and has
        /// no Arguments.
        /// </summary>
        private static void ParseFunc(Lexem lex)
        {
            if(!lex.Column.EndsWith(")"))
                return;

            lex.Oper = Oper.Function;

            if(lex.Column.IndexOf('(') == lex.Column.Length - 2)
                return;
            
            string args = lex.Column.Substring(lex.Column.IndexOf('(') + 1);
            lex.Column = lex.Column.Substring(0, lex.Column.IndexOf('('));
            int start = 0;
            // Arguments are split on commas or the closing parenthesis at brace depth zero, so an
            // argument may hold a {...} template that contains commas.
            int end = FindNext(args, start, ',', ')');
            lex.Column += "(";
            while (end != -1)
            {
                lex.Arguments = lex.Arguments ?? new List<Arg>();
                lex.Arguments.Add(new Arg { Expression = args.Substring(start, end - start) });
                start = end + 1;
                end = FindNext(args, start, ',', ')');
                lex.Column += ",";
            }
            lex.Column += ")";
        }
        /// <summary>
        /// Splits the text after '?' on top-level '?' and ':', and pairs the pieces as test and
        /// value; an odd last piece becomes the default. For example, "1:Open:2:Closed:Other" gives
        /// 1 to Open, 2 to Closed and the default Other.
        /// </summary>
        private static List<Case> ParseSwitch(string tale)
        {
            var lst = new List<Case>();
            var tmp = new List<string>();
            int start = 0;
            int end = FindNext(tale, start, '?', ':');
            while (end != -1)
            {
                tmp.Add(tale.Substring(start, end - start));
                start = end + 1;
                end = FindNext(tale, start, '?', ':');
            }

            // A trailing empty piece is not added, so text ending with ':' leaves no default.
            if (start < tale.Length)
                tmp.Add(tale.Substring(start));

            string[] parts = tmp.ToArray();
            for (int i = 0; i < parts.Length - 1; i += 2)
                lst.Add(new Case { Test = parts[i], Value = parts[i + 1] });

            if (parts.Length % 2 == 1)
                lst.Add(new Case { Value = parts.Last(), IsDefault = true });

            return lst;
        }
        /// <summary>
        /// Created on first access. The static constructor touches it first, so the built-ins are
        /// registered before any template is parsed or evaluated.
        /// </summary>
        public static DataScope GlobalScope
        {
            get
            {
                if (_globalScope == null)
                {
                    _globalScope = new DataScope();
                }
                return _globalScope;
            }
        }
        /// <summary>
        /// Fallback used when no scope knows the name. A name ending in ')' is a method call on the
        /// source. When the call has arguments, the source is a FeStak carrying the real target and
        /// the evaluated arguments, whose runtime types (object for null) select the overload
        /// through FunctionBinder. Other names go to DataBinder.Eval, and names starting with $
        /// yield null.
        /// </summary>
        private object ReflectValue(object source, string expression)
        {
            if (source == null || String.IsNullOrEmpty(expression) || expression[0] == '$')
                return null;

            if (expression.EndsWith(")"))
            {
                string name = expression.Substring(0, expression.IndexOf('('));
                // Counts the commas of the normalized key, which equal the argument count; for
                // example "Foo(,)" gives 1.
                int argcount = expression.Length - name.Length - 2;

                System.Type[] args = new System.Type[argcount];
                object[] values = null;
                if (argcount > 0)
                {
                    FeStak fs = (FeStak)source;
                    source = fs.Source;
                    for (int i = 0; i < fs.Args.Length; i++) args[i] = fs.Args[i] == null ? typeof(object) : fs.Args[i].GetType();
                    values = fs.Args;
                }

                var type = source.GetType();
                var fb = new FunctionBinder();
                var info = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public, fb, args, null);

                if (info == null)
                {
                    throw new Exception($"FormatExpression. У типа {source.GetType()} не определен метод {name}");
                }
                // Generic methods are closed over the leading argument types.
                if (info.IsGenericMethod)
                {
                    return info.MakeGenericMethod(args.Take(info.GetGenericArguments().Length).ToArray()).Invoke(source, values);
                }
                return info.Invoke(source, BindingFlags.InvokeMethod, fb, values, System.Globalization.CultureInfo.CurrentCulture);
            }

            return System.Web.UI.DataBinder.Eval(source, expression);
        }
        /// <summary>
        /// Resolves one path step. Scopes are tried in the order local, parse-time, external and
        /// global, so a local value overrides a registered function with the same key. A scope
        /// entry that is a Func&lt;object, object&gt; is called with the current source, which is a
        /// FeStak when the step has arguments. DBNull and empty strings come back as null, so later
        /// steps and nvl treat them as missing.
        /// </summary>
        private object EvaluateValue(object source, string expression, IDataSource externalScope)
        {
            object result = null;

            if (_LocalScope?.TryGetValue(source, expression, out result) == true ||
                _ParseScope?.TryGetValue(source, expression, out result) == true ||
                externalScope != null && externalScope.TryGetValue(source, expression, out result) ||
                _globalScope != null && _globalScope.TryGetValue(source, expression, out result))
            {
                if (result is Func<object, object> f)
                    result = f(source);
            }
            else
            {
                result = ReflectValue(source, expression);
            }
            
            return (result == DBNull.Value || (result as string) == "")
                ? null
                : result;
        }
        /// <summary>
        /// Builds the argument package for a call step. Source is the value the call applies to,
        /// and the arguments are evaluated against evalBase, the root source of the placeholder,
        /// not against the current step result. Arguments without braces stay literal strings.
        /// </summary>
        private FeStak PrepareStak(object source, Lexem lex, IDataSource externalScope, object evalBase)
        {
            FeStak args = new FeStak { Source = source, Args = new object[lex.Arguments.Count], ExternalScope = CascadeScope(externalScope) };
            for (int i = 0; i < lex.Arguments.Count; i++)
            {
                var arg = lex.Arguments[i];
                if (!arg.NeedEval())
                {
                    args.Args[i] = arg.Expression;
                    continue;
                }

                var exp = Mount(arg.Expression);
                // "{0}" means the argument was exactly one placeholder, so its raw object is
                // passed; any other template is rendered to a string.
                if (exp._Format == "{0}")
                    args.Args[i] = exp.GetValues(evalBase, externalScope)[0];
                else
                    args.Args[i] = exp.Eval(evalBase, externalScope);
            }
            return args;
        }
        /// <summary>
        /// Walks the chain from the placeholder's root source, replacing result at each step. A
        /// null result ends the walk with null, unless the chain ends in a case; that case then
        /// runs on null, so a test with an empty value can match.
        /// </summary>
        private object CalcPath(object source, Lexem lex, IDataSource externalScope)
        {
            Lexem step = lex;
            object result = source;
            while (step != null)
            {

                if (step.Oper == Oper.Case)
                {
                    result = this.DoSwitch(source, result, step, externalScope);
                }
                else if (result == null)
                {
                    if (step.LastPart.Oper != Oper.Case)
                        break;
                    step = step.LastPart;
                    continue;
                }
                else
                {
                    if (step.Oper == Oper.Drill)
                        result = this.DoDrill(result, step, externalScope, true);
                    else if (step.Oper == Oper.Format)
                        result = this.DoFormat(result, step, externalScope);
                    else if ((step.Column == ".") || (step.Column == ""))
                        result = source;
                    else
                    {
                        var args = (step.Arguments == null) ? result : PrepareStak(result, step, externalScope, source);
                        // A $-named value that holds braces is itself treated as a template and
                        // rendered against the current arguments, so scope entries can store
                        // templates.
                        if (step.Column.StartsWith("$"))
                        {
                            result = EvaluateValue(args, step.Column, externalScope);
                            var s = result as string ?? "";
                            result = s.Contains("{")
                                ? new eString(Mount(s).Eval(args, CascadeScope(externalScope)))
                                : result;
                        }
                        else
                            result = EvaluateValue(args, step.Column, externalScope);
                    }
                }
                step = step.NextPathPart;
                
                // A path ending in a dot before '=>', such as {Items.=>{Count}}, leaves an empty
                // link ahead of the drill. Here the drill is applied with useList false, so the
                // whole collection is passed as one source instead of being iterated.
                if (step != null && step.Oper == Oper.Property && step.Column == "" && step.NextPathPart != null)
                {
                    step = step.NextPathPart;
                    if (step.Oper == Oper.Drill)
                    {
                        result = DoDrill(result, step, externalScope, false);
                        step = step.NextPathPart;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Full evaluation of one slot: the path first, then optional HTML encoding.
        /// </summary>
        private object CalcValue(object source, Lexem lex, IDataSource externalScope)
        {
            var result = this.CalcPath(source, lex, externalScope);
            result = this.EncodeIfNeed(result, lex, externalScope);
            return result;
        }
        /// <summary>
        /// Layers this instance's local and parse-time scopes over the external one. When neither
        /// exists, the external scope is passed through unchanged.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private IDataSource CascadeScope(IDataSource externalScope) 
            => _LocalScope != null || _ParseScope != null
                ? new DataScope(_LocalScope, _ParseScope, externalScope)
                : externalScope;
        /// <summary>
        /// Called on the final value of a slot, and from DoFormat on the value before formatting.
        /// Whether encoding happens depends on a $encode value found through the scopes.
        /// </summary>
        private object EncodeIfNeed(object result, Lexem lex, IDataSource externalScope)
        {
            // недопустимые в HTML-элементе символы экранируются, только если это не кейс, атрибут или форматирование даты
            if (String.IsNullOrEmpty(result as string)
                || (lex.Column.StartsWith("$") && lex.NextPathPart == null)
                || lex.LastPart.Oper == Oper.Case
                || lex.LastPart.Oper == Oper.Format)
                return result;

            // не кодируем и системные переменные, определяющие направление (начиная с $dir)
            if (lex.Column.StartsWith("$") && lex.NextPathPart == null)
                return result;

            // пока можно задавать только HTML-кодировку
            if ((string)EvaluateValue(null, "$encode", externalScope) == "html")
                return System.Web.HttpUtility.HtmlEncode((string)result);

            return result;
        }
        /// <summary>
        /// Applies a composite format to the value. A format written as {0:{$name}} is indirect:
        /// for {0:{$dateFmt}}, "$dateFmt" is looked up and its value becomes the whole format, such
        /// as {0:dd.MM}. When the name is absent, "{0}" is used.
        /// </summary>
        private object DoFormat(object source, Lexem lex, IDataSource externalScope)
        {
            var format = lex.Column;
            if (format.StartsWith("{0:{$") && format.EndsWith("}}"))
            {
                format = format.Substring(4, format.Length - 6);
                format = (string)EvaluateValue(source, format, CascadeScope(externalScope)) ?? "{0}";
            }
            return string.Format(format, EncodeIfNeed(source, lex, externalScope));
        }
        /// <summary>
        /// Compares the current value with each case in order, and the first match wins. The
        /// default applies only when nothing else matches, and with no match and no default the
        /// result is null. Tests and values containing braces are rendered as templates against the
        /// root source. Null matches an empty test; otherwise a case matches by Equals or by the
        /// value's ToString.
        /// </summary>
        private object DoSwitch(object source, object result, Lexem lex, IDataSource externalScope)
        {
            Case item = lex.Cases.FirstOrDefault(c => c.IsDefault);
            DataScope local = null;
            foreach (var kase in lex.Cases)
            {
                string test = kase.Test;
                if (kase.TestNeedEval())
                {
                    // The combined scope is built at most once per call and shared by test and
                    // value evaluation.
                    if (local == null) local = new DataScope(_LocalScope, _ParseScope, externalScope);
                    test = Mount(kase.Test).Eval(source, local);
                }

                if (result == null && (test == null || test == "") ||
                    result != null && (result.Equals(test) || result.ToString().Equals(test)))
                {
                    item = kase;
                    break;
                }
            }
            if (item == null)
                result = null;
            else if (!item.ValueNeedEval())
                result = item.Value;
            else
            {
                if (local == null) 
                    local = new DataScope(_LocalScope, _ParseScope, externalScope);

                result = Mount(item.Value).Eval(source, local);
            }
            return result;
        }
        /// <summary>
        /// Renders the drill template. With useList and a collection, each element is rendered in
        /// turn with a FeStak whose Position starts at 1 and rises per element, and the non-empty
        /// pieces are concatenated. A leading br(,) slot's value is prepended to every piece, and a
        /// trailing one's value is put between pieces, never before the first. Anything else is
        /// rendered once as a whole, and the result is wrapped in eString.
        /// </summary>
        private object DoDrill(object source, Lexem lex, IDataSource externalScope, bool useList)
        {
            var format = Mount(lex.Column);

            if (useList && (source is ICollection || source is IList))
            {
                if (source is ICollection)
                {
                    // A non-list collection is copied into an array, so the loop below can treat
                    // it as an IList.
                    source = ((ICollection)source).OfType<object>().ToArray(); 
                }
                Lexem br = format._Lexems.LastOrDefault();
                if (br != null && br.Column != "br(,)") br = null;

                Lexem lb = format._Lexems.FirstOrDefault();
                if (lb != null && lb.Column != "br(,)") lb = null;

                // $numerate is read from the local scope first, then from the parse scope. When it
                // equals "valued", empty pieces do not advance Position, so the numbering counts
                // only rendered elements.
                object num = null;
                if (_LocalScope != null && _LocalScope.TryGetValue(null, "$numerate", out num))
                { }
                else
                    _ParseScope?.TryGetValue(null, "$numerate", out num);
                
                FeStak el = new FeStak { ExternalScope = this.CascadeScope(externalScope), Position = 1 };
                var result = "";
                foreach (object item in (IList)source)
                {
                    var s = format.Eval(item, el);
                    if (!String.IsNullOrEmpty(s))
                    {
                        if(lb != null)
                            s = (CalcValue(item, lb, el) ?? "").ToString() + s;
                        if (br != null && !String.IsNullOrEmpty(result))
                            s = (CalcValue(item, br, el) ?? "").ToString() + s;

                        result += s;
                    }
                    else if ("valued".Equals(num))
                        continue;

                    el.Position++;
                }
                source = result;
            }
            else
                source = format.Eval(source, this.CascadeScope(externalScope));

            return new eString((string)source);
        }

        /// <summary>
        /// Renders against the source with no external scope.
        /// </summary>
        public string Eval(object source) => Eval(source, null);
        /// <summary>
        /// Evaluates every slot. With a null source the slots stay null, and only the literal text
        /// is printed.
        /// </summary>
        object[] GetValues(object source, IDataSource externalScope)
        {
            var values = new object[_Lexems.Count];
            if (source != null)
            {
                for (int i = 0; i < _Lexems.Count; i++)
                {
                    var lex = _Lexems[i];
                    values[i] = this.CalcValue(source, lex, externalScope);
                }
            }
            return values;
        }

        /// <summary>
        /// Evaluates the slots, lets related items adjust them, then fills _Format; string.Format
        /// prints null slots as empty text.
        /// </summary>
        public string Eval(object source, IDataSource externalScope)
        {
            var values = this.GetValues(source, externalScope);
            this.AdjustRelatedItems(values, externalScope);
            return String.Format(_Format, values);
        }
        /// <summary>
        /// Runs in two passes. First, each RelatedItem without a decided Skip computes it from its
        /// slot index and all slot values. Then each item whose Skip is false and whose key
        /// contains "$(" is re-rendered through a template value; for the key "label$(,)" the
        /// template is looked up as $label$template and evaluated with the item as source.
        /// </summary>
        private void AdjustRelatedItems(object[] values, IDataSource externalScope)
        {
            // set labels autoskip or skip
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    var ri = values[i] as RelatedItem;
                    if (ri != null && !ri.Skip.HasValue)
                    {
                        ri.CalculateSkip(i, values);
                    }
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                var ri = values[i] as RelatedItem;
                if (ri != null && !ri.Skip.GetValueOrDefault(true))
                {
                    int templatePos = _Lexems[i].Column.IndexOf("$(");
                    if (templatePos != -1)
                        values[i] = FormatExpression
                            .Mount("{$" + _Lexems[i].Column.Substring(0, templatePos + 1) + "template}")
                            .Eval(values[i], this.CascadeScope(externalScope));
                }
            }
        }

        /// <summary>
        /// Returns the shared parsed instance for the text, parsing it on first use. When parsing
        /// throws, nothing is cached.
        /// </summary>
        internal static FormatExpression Mount(string expression)
        {
            if (!_known.TryGetValue(expression, out var result))
            {
                result = Parse(expression);
                _known[expression] = result;
            }
            return result;
        }

        /// <summary>
        /// Evaluates each slot of exp and wraps string values in eString, the form Condition
        /// inspects.
        /// </summary>
        public static object[] Calculate(object source, string exp, IDataSource externalScope)
        {
            var values = Mount(exp).GetValues(source, externalScope);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is string) 
                    values[i] = new eString((string)values[i]);
            }
            return values;
        }

        /// <summary>
        /// Entry point for one-off formatting. When extra arguments are given or the source is an
        /// IDataSource, a FeStak carrying the source and the arguments becomes the external scope,
        /// and the IDataSource ones are merged into a DataScope. Otherwise no external scope is
        /// used.
        /// </summary>
        public static string Format(string expression, object source, params object[] args)
        {
            FeStak extScope = null;
            if ((args?.Length ?? 0) != 0 || source is IDataSource)
            {
                var scopes = new[] { source as IDataSource }.Union(args.OfType<IDataSource>()).ToArray();
                extScope = new FeStak
                {
                    Source = source,
                    Args = args,
                    ExternalScope = scopes.Length != 0 ? new DataScope(scopes) : null
                };
            }
            return Mount(expression).Eval(source, extScope);
        }

        /// <summary>
        /// Truthiness used by Where, First and Last. It is true only for a boolean true, or for a
        /// string or eString whose text is "1" or "True"; null and everything else count as false.
        /// </summary>
        static bool Condition(object o, Func<object, object> exp)
        {
            object result = exp(o);
            
            if (result == null)
                return false;

            return result is bool && (bool)result
                || result is eString && (((eString) result).Source == "1" || ((eString) result).Source == "True")
                || result is string && (result.Equals("1") || result.Equals("True"));
        }

        /// <summary>
        /// One branch of a ?-switch; the default branch has no test.
        /// </summary>
        class Case
        {
            internal string Test;
            internal string Value;
            internal bool IsDefault;
            internal bool TestNeedEval()
                => !IsDefault && !String.IsNullOrEmpty(Test) && Test.Contains('{');
            internal bool ValueNeedEval()
                => !String.IsNullOrEmpty(Value) && Value.Contains('{');
        }

        /// <summary>
        /// A call argument as written in the template.
        /// </summary>
        class Arg
        {
            internal string Expression;
            internal bool NeedEval()
                => !String.IsNullOrEmpty(Expression) && Expression.Contains('{');
        }

        /// <summary>
        /// One link of a placeholder's path. NextPathPart continues the chain, and Oper says how
        /// the link is applied.
        /// </summary>
        class Lexem
        {
            internal string Column;
            internal List<Case> Cases;
            internal List<Arg> Arguments;
            internal Lexem NextPathPart;
            internal Oper Oper = Oper.Property;
            public override string ToString()
                => $"{Oper}:{Column}";

            /// <summary>
            /// Follows NextPathPart to the end of the chain, where Parse attaches the operator
            /// link.
            /// </summary>
            public Lexem LastPart
            {
                get { return NextPathPart != null ? NextPathPart.LastPart : this; }
            }

        }
        /// <summary>
        /// Property reads a value and Function calls a registered function or a method. Format,
        /// Case and Drill mark the operator link that ends a chain.
        /// </summary>
        enum Oper
        {
            Format,
            Case,
            Drill,
            Property,
            Function
        }
    }
}
