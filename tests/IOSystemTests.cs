/*
 * Each test gets its own temporary path with a random name, and Dispose, which xUnit calls after
 * each test, deletes the file there. One test saves a small net with SaveAs, loads it into a new
 * graph and compares objects by UID. Another repeats the round trip under a culture that writes
 * decimals with a comma. A third checks that loading a file that is not a save throws and leaves
 * CurrentFile unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Linq;
using System.Windows;
using PetriNetSharp.Engine;
using Xunit;

namespace PetriNetSharp.Tests
{
    public class IOSystemTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per test instance, so tests never share or overwrite one another's file.
        /// </summary>
        private string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pns");
        private IOSystem ioSystem = new IOSystem();

        public void Dispose()
        {
            // File.Delete does not throw when the file does not exist.
            File.Delete(file);
        }

        [Fact]
        public void SaveAsThenLoadGivesTheNetBack()
        {
            PetriNetGraph graph = new PetriNetGraph();
            Place input = graph.AddPlace(new Point(10, 20));
            input.Name = "Buffer";
            input.StartingTokens = 3;
            input.MaxTokens = 7;
            // A fractional coordinate checks that positions keep their fractions through the file.
            Transition transition = graph.AddTransition(new Point(30.5, 40));
            transition.TokensToTransfer = 2;
            Place output = graph.AddPlace(new Point(50, 60));
            graph.AddArc(new Arc(input, transition));
            graph.AddArc(new Arc(transition, output));

            ioSystem.SaveAs(graph, file);
            PetriNetGraph loaded = ioSystem.Load(file);

            // Loaded objects are new instances, so they are found by UID; PetriObject equality
            // also rests on the UID.
            Place loadedInput = loaded.GetPlace(input.UID);
            Assert.Equal("Buffer", loadedInput.Name);
            Assert.Equal(new Point(10, 20), loadedInput.Location);
            Assert.Equal(3, loadedInput.StartingTokens);
            Assert.Equal(7, loadedInput.MaxTokens);
            Transition loadedTransition = loaded.GetTransition(transition.UID);
            Assert.Equal(transition.Name, loadedTransition.Name);
            Assert.Equal(new Point(30.5, 40), loadedTransition.Location);
            Assert.Equal(2, loadedTransition.TokensToTransfer);
            Assert.Equal(2, loaded.Places.Count);
            Assert.Equal(2, loaded.Arcs.Count);
            // Compared as UID sequences, element by element, since the loaded places are distinct
            // objects.
            Assert.Equal(new[] { input.UID }, loadedTransition.InputPlaces.Select(p => p.UID));
            Assert.Equal(new[] { output.UID }, loadedTransition.OutputPlaces.Select(p => p.UID));
            // SaveAs records the path it wrote as the current file.
            Assert.Equal(file, ioSystem.CurrentFile);
        }

        [Fact]
        public void ASaveMadeUnderACommaDecimalCultureLoadsBack()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 10.5 is formatted as "10,5", so the round trip passes only if saving
            // and loading agree whatever the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PetriNetGraph graph = new PetriNetGraph();
                Place place = graph.AddPlace(new Point(10.5, 20.25));
                Transition transition = graph.AddTransition(new Point(30.75, 40.5));

                ioSystem.SaveAs(graph, file);
                PetriNetGraph loaded = ioSystem.Load(file);

                Assert.Equal(new Point(10.5, 20.25), loaded.GetPlace(place.UID).Location);
                Assert.Equal(new Point(30.75, 40.5), loaded.GetTransition(transition.UID).Location);
            }
            finally
            {
                // The culture belongs to the thread and outlives the test, so it is restored even
                // when an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadOfAFileThatIsNotASaveThrowsAndKeepsTheCurrentFile()
        {
            // Saving first sets CurrentFile, so the test can see whether a failed load changes it.
            ioSystem.SaveAs(new PetriNetGraph(), file);
            // GetTempFileName creates an empty file, which is then overwritten with text that is
            // not a save.
            string other = Path.GetTempFileName();
            File.WriteAllText(other, "not a PetriNetSharp save");
            try
            {
                // ThrowsAny accepts any exception type, derived ones included, so no particular
                // failure type is pinned.
                Assert.ThrowsAny<Exception>(() => ioSystem.Load(other));
                Assert.Equal(file, ioSystem.CurrentFile);
            }
            finally
            {
                File.Delete(other);
            }
        }
    }
}
