// Stand-in for Unity's AssetBundle (UnityEngine): reads the placeholder bundle's plain text, one
// asset a line, `name: Type words...`, with lines indented under a GameObject as its children,
// `path/of/child: words...`. A word is a component to add, or field=value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            // A missing file gives null here with nothing logged, where Unity also logs an error.
            if (!File.Exists(path)) return null;
            AssetBundle bundle = new AssetBundle();
            GameObject prefab = null;
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim() != ""))
            {
                string[] parts = line.Split(':', 2);
                List<string> words = parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                object target;
                if (char.IsWhiteSpace(line[0]))
                {
                    Transform t = prefab.transform;
                    foreach (string n in parts[0].Trim().Split('/'))
                    {
                        Transform child = t.Find(n);
                        if (child == null)
                        {
                            child = new GameObject(n, false).transform;
                            child.parent = t;
                        }
                        t = child;
                    }
                    target = t.gameObject;
                }
                else
                {
                    Object asset = words[0] == "GameObject" ? prefab = new GameObject(null, false) : (Object)Activator.CreateInstance(type(words[0]));
                    asset.name = Path.GetFileNameWithoutExtension(parts[0]);
                    bundle.assets[parts[0]] = asset;
                    target = asset;
                    words.RemoveAt(0);
                }
                foreach (string word in words) bundle.apply(target, word);
            }
            return bundle;
        }

        /// <summary>
        /// The first entry whose key equals the name, or ends it after a slash, is taken and only
        /// then cast, so a same-named asset of another type stored first gives null, where Unity
        /// picks by type before choosing.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => assets.FirstOrDefault(a => a.Key == name || name.EndsWith("/" + a.Key)).Value as T;

        void apply(object target, string word)
        {
            string[] pair = word.Split('=', 2);
            GameObject g = target as GameObject;
            if (pair.Length == 1)
            {
                g.AddComponent(type(word));
                return;
            }
            // Fields are looked up on the object, or on a GameObject's components, Transform included
            object owner = g == null ? target : g.components.First(c => member(c, pair[0]) != null);
            MemberInfo m = member(owner, pair[0]);
            Type memberType = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
            Type made = type(pair[1]);
            object value;
            if (made != null) value = g != null && made.IsSubclassOf(typeof(Component)) ? g.AddComponent(made) : Activator.CreateInstance(made);
            else if (assets.ContainsKey(pair[1])) value = assets[pair[1]];
            else if (memberType == typeof(Vector3))
            {
                float[] v = pair[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                value = new Vector3(v[0], v[1], v[2]);
            }
            else value = Convert.ChangeType(pair[1], memberType, CultureInfo.InvariantCulture);
            if (m is FieldInfo field) field.SetValue(owner, value);
            else ((PropertyInfo)m).SetValue(owner, value);
        }

        static MemberInfo member(object o, string name) => (MemberInfo)o.GetType().GetField(name) ?? o.GetType().GetProperty(name);

        // Type names are looked up among the stand-ins' types and those of the assemblies that use them
        static Type type(string name)
        {
            Assembly stubs = typeof(Object).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == stubs || (!a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)))
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name);
        }
    }
}
