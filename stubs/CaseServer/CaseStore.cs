// Stand-in for the forensic case server: its data, kept in one JSON file and written back after
// every change. Layout:
//   { "NextID": n,
//     "Users": [ { "LoginID": ..., "PasswordHash": ... } ],      who may sign in (put there by hand)
//     "Tokens": { "<token>": "<LoginID>" },                     tokens handed out
//     "Collections": { "<path>": [ entities ] },                e.g. "cases", "cases/42/custodians",
//                                                                "master/plugins/dataload"
//     "PluginRuns": [ { ExecutionType, CaseID, JobID, TasksToRun, ReceivedOn } ] }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaseServer
{
    public sealed class CaseStore
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        readonly string file;
        public readonly object Lock = new object();
        public JObject Root { get; }

        public CaseStore(string file)
        {
            this.file = file;
            Root = File.Exists(file) ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), Settings) : new JObject();
            foreach (var key in new[] { "Users", "PluginRuns" }) if (Root[key] == null) Root[key] = new JArray();
            foreach (var key in new[] { "Tokens", "Collections" }) if (Root[key] == null) Root[key] = new JObject();
            if (Root["NextID"] == null) Root["NextID"] = 1;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, Root.ToString(Formatting.Indented));
        }

        /// <summary>A new ID, above every ID the file holds.</summary>
        public long NewID()
        {
            long used = Root["Collections"].Children<JProperty>().SelectMany(p => p.Value.Children<JObject>())
                .SelectMany(e => e.DescendantsAndSelf().OfType<JObject>()).Select(o => ID(o)).DefaultIfEmpty(0).Max();
            long next = Math.Max((long)Root["NextID"], used + 1);
            Root["NextID"] = next + 1;
            return next;
        }

        public JArray Collection(string path)
        {
            var all = (JObject)Root["Collections"];
            return all[path] as JArray ?? (JArray)(all[path] = new JArray());
        }

        public static long ID(JToken entity) => entity is JObject o && Prop(o, "ID") is JValue v && long.TryParse(v.ToString(), out var id) ? id : 0;

        public JObject Find(string path, long id) => Collection(path).Children<JObject>().FirstOrDefault(e => ID(e) == id);

        /// <summary>A property by name, ignoring case (the entities are written by Json.NET, which
        /// reads them back the same way).</summary>
        public static JToken Prop(JObject o, string name) =>
            o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        public static void SetProp(JObject o, string name, JToken value)
        {
            var p = o.Properties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p != null) p.Value = value;
            else o[name] = value;
        }
    }
}
