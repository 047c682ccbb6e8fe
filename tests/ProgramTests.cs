/*
 * Tests Program.Main against a throwaway folder tree that holds nested .oep project files, a
 * standalone OgmoEntity_ .oen file and a project with no EntityDefinitions. Main runs twice with
 * the working directory switched to that tree and console output captured. The asserts then check
 * four things: Player was written out as its own .oen, each project lists every definition exactly
 * once, the empty project is untouched, and it is reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace OgmoEntity.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_SharesEveryDefinitionWithEveryProjectOnce()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Kept in a variable so the file can later be compared byte for byte to prove it was
            // not rewritten.
            string none = "<project><Name>Empty</Name></project>";
            Write(folder, "a/one.oep", "<project><EntityDefinitions><!-- player -->" +
                "<EntityDefinition Name=\"Player\" Limit=\"1\"><Size>16</Size></EntityDefinition>" +
                "</EntityDefinitions></project>");
            Write(folder, "b/c/two.oep",
                "<project><EntityDefinitions><EntityDefinition Name=\"Coin\" /><EntityDefinition /></EntityDefinitions></project>");
            Write(folder, "OgmoEntity_Bat.oen", "<?xml version=\"1.0\"?><EntityDefinition Name=\"Bat\" />");
            Write(folder, "d/none.oep", none);

            string oldDirectory = Directory.GetCurrentDirectory();
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(folder);
                Console.SetOut(output);
                Program.Main(new string[0]);
                // The second run checks that rerunning adds no duplicates.
                Program.Main(new string[0]);
            }
            finally
            {
                // Restored in finally so a throwing Main cannot leave the process's console or
                // directory changed.
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(oldDirectory);
            }

            XmlElement player = Load(folder, "OgmoEntity_Player.oen").DocumentElement;
            Assert.Equal("1", player.GetAttribute("Limit"));
            Assert.Equal("16", player["Size"].InnerText);

            foreach (string project in new[] { "a/one.oep", "b/c/two.oep" })
            {
                XmlElement defs = Load(folder, project)["project"]["EntityDefinitions"];
                // Sorted because order is not asserted; the unnamed definition yields "" from
                // GetAttribute.
                Assert.Equal(new[] { "", "Bat", "Coin", "Player" }, defs.ChildNodes.Cast<XmlElement>()
                    .Select(d => d.GetAttribute("Name")).OrderBy(n => n));
            }

            Assert.Equal(none, File.ReadAllText(Path.Combine(folder, "d/none.oep")));
            // Paths are reported relative to the working directory, hence the leading ".".
            Assert.Contains("Couldn't find entity definitions in " + Path.Combine(".", "d", "none.oep"),
                output.ToString());
            Directory.Delete(folder, true);
        }

        private static void Write(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static XmlDocument Load(string folder, string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(folder, name));
            return doc;
        }
    }
}
