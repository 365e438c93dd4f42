/*
 * Turns arbitrary objects into log text in two ways. DeepDump serializes to JSON with Json.NET,
 * while Dump and Write build an indented, reflection-based listing through Dumper. Dumper appends
 * all output to one string and tracks the current nesting level against the requested depth.
 * WriteObject dispatches scalars, enumerables and other objects; WriteWithReflection writes one
 * member per line; WriteReflectionChildren recurses one level deeper into reference-typed members.
 * A failure while reflecting is rethrown up to Write, which turns it into a returned message.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Dalnolin.Log
{
    public static class ObjectDumper
    {
        public static string DeepDump(this object value)
        {
            // Marking every serializer error as handled lets Json.NET skip a member whose getter
            // throws instead of aborting the whole dump.
            var settings = new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    args.ErrorContext.Handled = true;
                }
            };
            return JsonConvert.SerializeObject(value, settings);
        }

        public static string Dump(this object value)
        {
            return Write(value);
        }

        public static string Write(object element)
        {
            return Write(element, 1);
        }

        public static string Write(object element, int depth)
        {
            return Write(element, depth, string.Empty);
        }

        public static string Write(object element, int depth, string prefix)
        {
            try
            {
                using (var dump = new Dumper(depth))
                {
                    return dump.WriteObject(prefix, element);
                }
            }
            catch (Exception ex)
            {
                return "ObjectDumper failed con convertion" + element?.ToString() + ex.ToString();
            }
        }
    }

    internal class Dumper : IDisposable
    {
        private string dumpResult;
        private int pos;
        private int level;
        private int depth;

        /// <summary>
        /// With depth 1, this is true at level 0 and false at level 1; at level 1, reference
        /// members are printed inline instead of expanded.
        /// </summary>
        private bool CanWriteEnumerable
        {
            get
            {
                return level + 1 <= depth;
            }
        }

        internal Dumper(int depth)
        {
            this.depth = depth;
        }

        private void WriteString(string s)
        {
            if (s != null)
            {
                dumpResult += s;
                pos += s.Length;
            }
        }

        private void WriteIndent()
        {
            for (var i = 0; i < level; i++)
                dumpResult += "\t";
        }

        private void WriteLine()
        {
            dumpResult += Environment.NewLine;
            pos = 0;
        }

        internal string WriteObject(string prefix, object element)
        {
            // A non-blank prefix becomes a heading followed by a blank line. For a scalar, the
            // prefix is written again before the value.
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                WriteString(prefix);
                WriteLine();
                WriteLine();
            }

            // Strings are checked before the IEnumerable branch, so they print as text rather than
            // as a sequence of characters.
            if (element == null || element is ValueType || element is string)
            {
                WriteIndent();
                WriteString(prefix);
                WriteValue(element);
                WriteLine();
            }
            else
            {
                var enumerableElement = element as IEnumerable;
                if (enumerableElement != null)
                {
                    WriteEnumerable(prefix, enumerableElement);
                }
                else
                {
                    WriteWithReflection(prefix, element);
                }
            }

            return dumpResult;
        }

        private void WriteWithReflection(string prefix, object element)
        {
            // Selects public instance fields plus properties with a public getter. Because &&
            // binds tighter than ||, the getter check applies only to properties.
            var members = element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance).Where(x => (x as FieldInfo != null) || (x as PropertyInfo != null) && (x as PropertyInfo).GetGetMethod() != null).ToArray();
            WriteIndent();

            var wroteSomething = false;
            foreach (var m in members)
            {
                try
                {
                    var f = m as FieldInfo;
                    var p = m as PropertyInfo;
                    // A newline goes before each written member except the first. Resetting
                    // wroteSomething for a skipped member keeps the newline already written from
                    // being doubled.
                    if (wroteSomething)
                        WriteLine();
                    else
                        wroteSomething = true;

                    var t = f != null ? f.FieldType : p.PropertyType;
                    // Scalars are always written here. Reference members are written inline only
                    // at the depth limit, where WriteValue shows them as { } or ...; otherwise
                    // WriteReflectionChildren handles them.
                    if (t.IsValueType || t == typeof(string) || !CanWriteEnumerable)
                    {
                        WriteString(m.Name);
                        WriteString(" : ");
                        WriteValue(f != null ? f.GetValue(element) : p.GetValue(element, null));
                    }
                    else
                        wroteSomething = false;
                }
                catch (Exception)
                {
                    // Records the failing member and then rethrows, so Write returns its own
                    // failure message, which does not include this partial text.
                    WriteString(m.Name + string.Format(" Couldnt have been dumped, its type: {0}", m.ReflectedType.GetType().FullName));
                    throw;
                }

            }

            if (wroteSomething)
                WriteLine();

            WriteReflectionChildren(element, members);
        }

        private void WriteEnumerable(string prefix, IEnumerable enumerableElement)
        {
            // Items stay at the current level. Only WriteReflectionChildren raises level, so
            // nested collections are not limited by depth.
            foreach (var item in enumerableElement)
            {
                if (item is IEnumerable && item is string && !CanWriteEnumerable)
                {
                    WriteIndent();
                    WriteString(prefix);
                    WriteValue(item);
                    WriteLine();
                }
                else
                    WriteObject(prefix, item);
            }
        }

        private void WriteReflectionChildren(object element, MemberInfo[] members)
        {
            // At depth 1, the root at level 0 expands each child member at level 1. That child's
            // own reference members were already printed inline, and this check stops any further
            // recursion.
            if (level >= depth)
                return;

            foreach (var m in members)
            {
                var f = m as FieldInfo;
                var p = m as PropertyInfo;
                if (f == null && p == null)
                    continue;

                var t = f != null ? f.FieldType : p.PropertyType;
                if (t.IsValueType || t == typeof(string))
                    continue;

                var value = f != null ? f.GetValue(element) : p.GetValue(element, null);
                if (value == null)
                    continue;

                // Raising level around the recursive call indents the child one tab deeper and
                // counts it against depth.
                level++;
                WriteString(m.Name + " : " + Environment.NewLine);
                WriteObject(string.Empty, value);
                level--;
            }
        }

        private void WriteValue(object o)
        {
            if (o == null)
            {
                dumpResult += "null";
                return;
            }

            if (o is System.Drawing.Bitmap)
            {
                WriteString("{ }");
                return;
            }

            if (o is DateTime)
            {
                dumpResult += o.ToString();
                return;
            }

            // X8 prints the pointer in hex padded to at least eight digits, so 255 becomes
            // 000000FF.
            if (o is IntPtr)
            {
                dumpResult += ((IntPtr)o).ToString("X8");
                return;
            }

            // DateTime and IntPtr are handled above because this general value-type branch would
            // otherwise catch them.
            if (o is ValueType || o is string)
            {
                dumpResult += o.ToString();
                return;
            }

            if (o is IEnumerable)
            {
                dumpResult += "...";
                return;
            }

            WriteString("{ }");
        }

        public void Dispose(bool disposing)
        {

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
