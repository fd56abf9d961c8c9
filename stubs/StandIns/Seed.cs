// Reads the seed data of the stand-ins: data/seed.json beside the program, or the file the
// environment variable COMMUNICATOR_SEED names.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    internal static class Seed
    {
        public static JObject Load()
        {
            string path = Environment.GetEnvironmentVariable("COMMUNICATOR_SEED");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "seed.json");
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        public static List<T> List<T>(JObject seed, string name)
        {
            return seed[name]?.ToObject<List<T>>() ?? new List<T>();
        }
    }

    /// <summary>
    /// A phone of the seed data as the PBX and the desk phones see it.
    /// </summary>
    public class SeedPhone
    {
        public string Extension { get; set; }
        public string Mobile { get; set; }
        public string IP { get; set; }
        public int ConnectionMethod { get; set; }
        public bool IsRegistered { get; set; }
        public bool Answers { get; set; } = true;
    }

    internal class SeedEmployee
    {
        public string Name { get; set; }
        public List<SeedPhone> Phones { get; set; } = new List<SeedPhone>();
    }
}
