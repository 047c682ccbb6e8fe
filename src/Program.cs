/*
 * Finds each .oep project under the working directory, writes every entity definition in it to its
 * own .oen file in the working directory, then rebuilds the project's definitions from all .oen
 * files found anywhere under that directory and saves the project over itself. Because each import
 * follows an export, a project also gains definitions exported by projects processed before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace OgmoEntity
{
    class Program
    {
        public static void Main(string[] args)
        {
            string[] searchPatterns = new string[] { "*.oep" };
            foreach (string filename in GetMatchingFiles(".", searchPatterns))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filename);

                XmlNode entityDefinitions = doc["project"]["EntityDefinitions"];
                // A project without this element is reported and left unsaved.
                if ( entityDefinitions == null )
                {
                    Console.WriteLine("Couldn't find entity definitions in " + filename);
                    continue;
                }

                SaveEntities(entityDefinitions);

                ImportEntities(doc);

                doc.Save(filename);
            }
        }

        /// <summary>
        /// Walks the folder tree with a stack instead of recursion.
        /// </summary>
        private static List<string> GetMatchingFiles(string directory, string[] patterns)
        {
            List<string> files = new List<string>();
            Stack<string> folders = new Stack<string>();
            folders.Push(directory);

            while (folders.Count > 0)
            {
                string path = folders.Pop();
                
                try
                {
                    foreach (string pattern in patterns)
                    {
                        files.AddRange(Directory.GetFiles(path, pattern));
                    }

                    foreach (string subfolder in Directory.GetDirectories(path))
                        folders.Push(subfolder);

                    
                }
                catch {}
            }
            return files;
        }

        private static void SaveEntities(XmlNode entityDefs)
        {
            foreach (XmlElement def in entityDefs.SelectNodes("*"))
            {
                XmlDocument defDoc = new XmlDocument();
                defDoc.AppendChild(defDoc.ImportNode(def, true));
                // The Name attribute sets the file name, so definitions sharing a name overwrite
                // each other and the last one wins.
                defDoc.Save("OgmoEntity_" + def.GetAttribute("Name") + ".oen");
            }

        }

        private static void ImportEntities(XmlDocument doc)
        {
            string[] searchPatterns = new string[] { "*.oen" };

            // For an element, RemoveAll also drops its attributes, not just its children.
            doc["project"]["EntityDefinitions"].RemoveAll();

            foreach (string filename in GetMatchingFiles(".", searchPatterns))
            {
                Console.WriteLine(filename);

                XmlDocument defDoc = new XmlDocument();
                defDoc.XmlResolver = null;
                defDoc.Load(filename);

                // The node must be imported before it can join a different document.
                doc["project"]["EntityDefinitions"].AppendChild(doc.ImportNode(defDoc.DocumentElement, true));
            }
        }
        
    }
}
