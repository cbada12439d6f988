/*
 * Converts an object graph to line-based text and back, using reflection over public fields. Each
 * object or array becomes a block: a header line naming its type, an id line, one key:type:value
 * line per field or element, and a closing "=" line. Objects already written are referenced by id
 * with the REF tag, and an extra "=" after the root's block ends the data. Writing is depth-first,
 * with children emitted before their parent, so the root, id 0, comes last. Reading calls each
 * parameterless constructor, defers REF values until every block is read, and then calls
 * OnSimpleDeserialize on each non-array object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Butcher.BlockScript
{
    [Serializable]
    public class SimpleTextSerializer
    {
        /// <summary>
        /// Assembly of Vector2, used by StrToType as the fallback when Type.GetType cannot resolve
        /// a bare full name.
        /// </summary>
        private static string unityAssemblyName = Assembly.GetAssembly(typeof(Vector2)).FullName;
        /// <summary>
        /// Write side: objects that already have an id. Lookup uses Equals, so equal boxed values,
        /// such as two identical Vector2s, share one id.
        /// </summary>
        private readonly Dictionary<object, uint> objToID = new Dictionary<object, uint>();
        private readonly Dictionary<uint, object> idToObj = new Dictionary<uint, object>();

        /// <summary>
        /// Read side: REF entries waiting for their target, and created objects that still need
        /// OnSimpleDeserialize.
        /// </summary>
        private readonly List<LazyReference> lazyReferences = new List<LazyReference>();
        private readonly List<object> readObjects = new List<object>();

        private int readLines;
        private uint objectID;
        /// <summary>
        /// Set when a lone "=" appears where a block header is expected, which stops the read loop.
        /// </summary>
        private bool endOfData;

        /// <summary>
        /// Ids restart at 0 on each call, so a non-null root always gets id 0. The footer written
        /// after the root's block is the end-of-data marker that Deserialize stops on.
        /// </summary>
        public void Serialize(Stream stream, object obj)
        {
            if (stream == null)
                throw new Exception("Can't serialize: stream is null.");

            StreamWriter sw = new StreamWriter(stream);
            endOfData = false;
            objectID = 0;
            objToID.Clear();
            WriteObject(sw, obj);
            WriteFooter(sw);

            objToID.Clear();
            sw.Flush();
        }

        private void WriteObject(StreamWriter sw, object obj)
        {
            if (obj == null)
                return;

            // The id is registered before the body is written, so a field pointing back to an
            // object still being written becomes a REF instead of recursing again.
            uint myID = objectID++;
            objToID[obj] = myID;

            // Arrays get no OnSimpleSerialize call, and on reading they are not added to
            // readObjects either.
            if (obj is Array)
                WriteArrayBody(sw, obj as Array, myID);
            else
            {
                TriggerEvent(obj, "OnSimpleSerialize");
                WriteObjectBody(sw, obj, myID);
            }
        }

        private void WriteArrayBody(StreamWriter sw, Array arr, uint id)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                object val = arr.GetValue(i);
                // Only values whose type code is Object become separate blocks; primitives,
                // strings, enums and null do not. Guid is excluded so it is written inline as
                // text.
                if (Convert.GetTypeCode(val) == TypeCode.Object && !(val is Guid) && !objToID.ContainsKey(val))
                    WriteObject(sw, val);
            }

            // The header and elements come after all nested blocks, so every element that is an
            // object already has an id.
            WriteHeader(sw, arr, id);
            WriteField(sw, "length", arr.Length);
            for (int i = 0; i < arr.Length; i++)
                WriteField(sw, i.ToString(), arr.GetValue(i));
            WriteFooter(sw);
        }

        private void WriteObjectBody(StreamWriter sw, object obj, uint id)
        {
            // GetFields returns public fields; IsSerializable then drops static, const and
            // [NonSerialized] ones.
            FieldInfo[] fieldsInfo = obj.GetType().GetFields();
            for (int i = 0; i < fieldsInfo.Length; i++)
            {
                FieldInfo fi = fieldsInfo[i];
                object val = fi.GetValue(obj);
                if (IsSerializable(fi) && Convert.GetTypeCode(val) == TypeCode.Object && !(val is Guid) && !objToID.ContainsKey(val))
                    WriteObject(sw, val);
            }

            WriteHeader(sw, obj, id);
            for (int i = 0; i < fieldsInfo.Length; i++)
            {
                FieldInfo fi = fieldsInfo[i];
                if (!IsSerializable(fi))
                    continue;

                object val = fi.GetValue(obj);
                WriteField(sw, fi.Name, val);
            }
            WriteFooter(sw);
        }

        private static void WriteFooter(StreamWriter sw)
        {
            sw.WriteLine("=");
        }

        private void WriteHeader(StreamWriter sw, object obj, uint id)
        {
            Type t = obj.GetType();

            // An array header records the element type, which the reader needs for
            // Array.CreateInstance.
            if (obj is Array)
                Write(sw, "array", t.GetElementType().FullName);
            else
                Write(sw, "obj", t.FullName);
            
            Write(sw, "id", id);
        }

        private void WriteField(StreamWriter sw, string name, object val)
        {
            // Any value that has an id, including a struct equal to one already written, is
            // written as a reference.
            if (val != null && objToID.ContainsKey(val))
                Write(sw, name, objToID[val], true);
            else
                Write(sw, name, val);
        }

        /// <summary>
        /// Lines follow key:type:value, with REF in place of the type for references and NULL for
        /// null values; values are formatted with the invariant culture.
        /// </summary>
        private void Write(StreamWriter sw, string key, object val, bool isRef = false)
        {
            if (val != null)
            {
                string str = Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture);
                // Backslashes are doubled before newlines become \n, so text that already holds a
                // backslash followed by n survives: it is written as \\n and the reader turns it
                // back into a backslash and n.
                str = Regex.Replace(str, @"\\", @"\\", RegexOptions.Multiline);
                str = Regex.Replace(str, "\n", @"\n", RegexOptions.Multiline);
                sw.WriteLine("{0}:{1}:{2}", key, isRef ? "REF" : val.GetType().FullName, str);
            }
            else
                sw.WriteLine("{0}:{1}:{2}", key, "NULL", "null");
        }

        /// <summary>
        /// Returns null when no block with id 0 was read, e.g. for a stream that starts with "=".
        /// </summary>
        public object Deserialize(Stream stream)
        {
            if (stream == null)
                throw new Exception("Can't deserialize: stream is null.");

            StreamReader sr = new StreamReader(stream);

            lazyReferences.Clear();
            readObjects.Clear();
            idToObj.Clear();

            endOfData = false;
            readLines = 0;

            while(!sr.EndOfStream && !endOfData)
                ReadObject(sr);

            if (!idToObj.ContainsKey(0))
                return null;

            object rootObject = idToObj[0];

            // References are resolved only after all blocks exist, because a REF can point to an
            // object whose block comes later, such as a parent referenced from its child.
            for (int i = 0; i < lazyReferences.Count; i++)
                lazyReferences[i].Resolve();

            // Callbacks run after resolution, so hooks like Pin.OnSimpleDeserialize see their
            // reference arrays filled; the order follows reading, children before parents.
            for (int i = 0; i < readObjects.Count; i++)
                TriggerEvent(readObjects[i], "OnSimpleDeserialize");

            readObjects.Clear();
            lazyReferences.Clear();
            idToObj.Clear();

            return rootObject;
        }

        private object ReadObject(StreamReader sr)
        {
            object ret = null;
            
            Entry header = ReadNextEntry(sr, string.Empty);

            if (header.isEnd)
            {
                endOfData = true;
                return null;
            }

            // The id line must follow the header; an id value of another type reads as 0 through
            // ReadNextVal.
            uint id = ReadNextVal<uint>(sr, "id");

            if (!(header.value is string))
                throw new UnityException("Header is not string!");

            try
            {
                if (header.key == "array")
                    ret = ReadArrayBody(header.value as string, sr);
                else
                {
                    ret = ReadObjectBody(header.value as string, sr);
                    readObjects.Add(ret);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("At line {0} (next line: {1}): {2}", readLines, sr.ReadLine(), e.Message));
                throw e;
            }

            // A second block with the same id makes the stream invalid.
            if (idToObj.ContainsKey(id))
                throw new UnityException("ID already exists!");

            idToObj[id] = ret;
            return ret;
        }

        private object ReadArrayBody(string elementTypeName, StreamReader sr)
        {
            // An array block must list its length first, then exactly that many elements keyed 0,
            // 1, 2 and so on, then "=".
            int len = ReadNextVal<int>(sr, "length");
            Type elemT = StrToType(elementTypeName);
            Array arr = Array.CreateInstance(elemT, len);

            for (int i = 0; i < len; i++)
            {
                Entry elem = ReadNextEntry(sr, i.ToString());
                // Reference elements are filled in later by ArrayResolver at this index.
                if (elem.type == typeof(Reference))
                    lazyReferences.Add(new LazyReference() { obj = arr, id = (elem.value as Reference?).Value.id, fieldAddr = i, resolver = ArrayResolver });
                else
                    arr.SetValue(elem.value, i);
            }

            if (!ReadNextEntry(sr, string.Empty).isEnd)
                throw new UnityException("Array's length differs from element count!");

            return arr;
        }

        private object ReadObjectBody(string typeName, StreamReader sr)
        {
            Type t = StrToType(typeName);
            // Each serialized class needs a public parameterless constructor.
            object obj = Activator.CreateInstance(t);

            while (true)
            {
                if (sr.EndOfStream)
                    throw new UnityException("Unexpected end of stream!");
                
                Entry field = ReadNextEntry(sr, string.Empty);
                
                if (field.isEnd)
                    break;

                // Lines naming fields that the type does not have are ignored.
                FieldInfo fInfo = t.GetField(field.key);
                if (fInfo != null)
                {
                    if (field.type == typeof(Reference))
                        lazyReferences.Add(new LazyReference() { obj = obj, id = (field.value as Reference?).Value.id, fieldAddr = field.key, resolver = ObjectResolver });
                    else if (IsSerializable(fInfo))
                        fInfo.SetValue(obj, field.value);
                }
            }

            return obj;
        }

        private void ArrayResolver(object arr, object fieldAddr, uint id)
        {
            (arr as Array).SetValue(idToObj[id], (int)fieldAddr);
        }

        private void ObjectResolver(object obj, object fieldAddr, uint id)
        {
            Type t = obj.GetType();
            FieldInfo finfo = t.GetField((string)fieldAddr);
            if (finfo != null)
                finfo.SetValue(obj, idToObj[id]);
        }

        /// <summary>
        /// Returns default(T) instead of throwing when the stored value has another type.
        /// </summary>
        private T ReadNextVal<T>(StreamReader sr, string key = "")
	    {
            object o = ReadNextEntry(sr, key).value;
            if (o is T)
                return (T)o;
		    return default(T);
	    }

        private object ReadNextVal(StreamReader sr, string key = "")
        {
            return ReadNextEntry(sr, key).value;
        }

        /// <summary>
        /// When match is non-empty, the line must have that key; a mismatch throws after the line
        /// number is logged.
        /// </summary>
        private Entry ReadNextEntry(StreamReader sr, string match = "")
        {
            string line = sr.ReadLine();
            readLines++;

            // A lone "=" ends a block. It is checked before splitting because it has no colons.
            if (line == "=")
                return new Entry() { isEnd = true };

            try
            {
                // Splits into at most three parts, so colons inside the value survive.
                string[] elems = line.Split(new char[] {':'}, 3);
                string key = elems[0];
                string tname = elems[1];
                string svalue = elems[2];

                object value = null;
                Type t = null;

                switch (tname)
                {
                    case "REF":
                        uint id = uint.Parse(svalue);
                        value = new Reference() {id = id};
                        t = typeof(Reference);
                        break;

                    case "NULL":
                        value = null;
                        t = null;
                        break;

                    default:
                        t = StrToType(tname);
                        System.ComponentModel.TypeConverter tconv = System.ComponentModel.TypeDescriptor.GetConverter(t);
                        // Undoes the escaping from Write: \\ becomes one backslash and \n a
                        // newline, matched in one pass so escaped pairs cannot run together.
                        svalue = Regex.Replace(svalue, @"\\(\\|n)", m => m.Value == @"\n" ? "\n" : @"\", RegexOptions.Multiline);
                        // Values are parsed back through the type's TypeConverter with the
                        // invariant culture, matching Convert.ToString on writing.
                        value = tconv.ConvertFromInvariantString(svalue);
                        break;
                }

                if (match.Length > 0 && match != key)
                    throw new UnityException("Expected: " + match + ", got: " + key);
                
                return new Entry() { key = key, type = t, value = value, isEnd = false };
            }
            catch (Exception)
            {
                Debug.LogError("An error occured at line " + readLines + " (" + line + ")");
                throw;
            }
        }

        /// <summary>
        /// Hooks are found by name among public methods and invoked with no arguments; types
        /// without the hook are skipped.
        /// </summary>
        private void TriggerEvent(object obj, string eventName)
        {
            Type t = obj.GetType();
            MethodInfo minfo = t.GetMethod(eventName);
            if (minfo != null)
                minfo.Invoke(obj, new object[] { });
        }

        private Type StrToType(string type)
        {
            // Type.GetType with a bare name searches only the calling assembly and the core
            // library, so the name is retried qualified with the UnityEngine assembly.
            Type t = Type.GetType(type);
            if (t == null)
            {
                string qname = Assembly.CreateQualifiedName(unityAssemblyName, type);
                t = Type.GetType(qname);
            }
            return t;
        }

        private bool IsSerializable(FieldInfo fi)
        {
            // Excludes const, static and [NonSerialized] fields; writing and reading use the same
            // rule.
            return !fi.IsLiteral && !fi.IsStatic && fi.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length == 0;
        }

        private struct Entry
        {
            public bool isEnd;
            public string key;
            public Type type;
            public object value;
        }

        /// <summary>
        /// Marker that sets a REF id apart from an ordinary uint value in an Entry.
        /// </summary>
        private struct Reference
        {
            public uint id;
        }

        /// <summary>
        /// One deferred assignment: the resolver writes idToObj[id] into obj at fieldAddr, which is
        /// an array index or a field name.
        /// </summary>
        private class LazyReference
        {
            public object obj;
            public object fieldAddr;
            public uint id;
            public Action<object, object, uint> resolver;

            public void Resolve()
            {
                resolver(obj, fieldAddr, id);
            }
        }
    }
}
