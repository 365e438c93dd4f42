/*
 * Checks the object dumpers on small classes: DeepDump gives JSON, while Dump and
 * ObjectDumper.Write give indented name : value text cut off at a depth. Player, Seat and Table
 * nest three levels deep, and Broken has a throwing getter to show how each dumper handles
 * failure.
 */
using System;
using Xunit;

namespace Dalnolin.Log.Tests
{
    public class ObjectDumperTests
    {
        private static readonly string NewLine = Environment.NewLine;

        public class Table
        {
            public string Name = "Final";
        }

        public class Seat
        {
            public int Number { get; set; } = 3;
            public Table Table = new Table();
        }

        public class Player
        {
            public string Name = "Alice";
            public int Chips { get; set; } = 1500;
            public Seat Seat { get; set; } = new Seat();
        }

        public class Broken
        {
            public string Name { get; set; } = "Alice";
            public int Chips => throw new InvalidOperationException("no chips");
        }

        [Fact]
        public void DeepDumpGivesJsonAndSkipsThrowingGetters()
        {
            // DeepDump leaves out the throwing Chips and keeps Name.
            Assert.Equal("{\"Name\":\"Alice\"}", new Broken().DeepDump());
        }

        [Fact]
        public void DumpWritesMembersAndNestedObjectsDownToDepth()
        {
            var shallow = new Player().Dump();
            Assert.Contains("Name : Alice", shallow);
            Assert.Contains("Chips : 1500", shallow);
            // A nested object prints its name, then its members on following lines, indented by
            // one tab.
            Assert.Contains("Seat : " + NewLine + "\tNumber : 3", shallow);
            // At the default depth Table is shown only as "{ }", so its name Final never appears.
            Assert.Contains("Table : { }", shallow);
            Assert.DoesNotContain("Final", shallow);

            var deep = ObjectDumper.Write(new Player(), 2, "Player");
            Assert.StartsWith("Player" + NewLine + NewLine, deep);
            // With depth 2 the Table's members appear, indented by two tabs.
            Assert.Contains("Table : " + NewLine + "\t\tName : Final", deep);
        }

        [Fact]
        public void WriteReturnsFailureTextWhenGetterThrows()
        {
            // Dump returns the failure text instead of throwing, unlike DeepDump.
            Assert.StartsWith("ObjectDumper failed", new Broken().Dump());
        }
    }
}
