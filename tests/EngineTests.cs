/*
 * xUnit builds a new instance for each test, so every Fact starts from a fresh graph holding the
 * chain input place, transition, output place. The tests set starting tokens and limits, drive the
 * graph through Start, FireAllTransitions, Reset and Stop, and check the running, starting and
 * current token counts that result.
 */
using System.Windows;
using PetriNetSharp.Engine;
using Xunit;

namespace PetriNetSharp.Tests
{
    /// <summary>
    /// Builds nets the way MainWindow does: places and transitions through the graph, arcs from
    /// their two ends and then AddArc.
    /// </summary>
    public class EngineTests
    {
        private PetriNetGraph graph = new PetriNetGraph();
        private Place input;
        private Transition transition;
        private Place output;

        public EngineTests()
        {
            // AddPlace and AddTransition hand back the created objects, which the tests keep and
            // change directly.
            input = graph.AddPlace(new Point(10, 10));
            transition = graph.AddTransition(new Point(50, 10));
            output = graph.AddPlace(new Point(90, 10));
            // The tests treat this arc as making input an input place of the transition, and the
            // next one as making output its output place.
            graph.AddArc(new Arc(input, transition));
            graph.AddArc(new Arc(transition, output));
        }

        [Fact]
        public void FireMovesTokensToTransferFromEachInputToEachOutput()
        {
            // Set before Start because Place.Start copies StartingTokens into RunningTokens.
            input.StartingTokens = 5;
            transition.TokensToTransfer = 2;

            graph.Start();
            graph.FireAllTransitions();

            // Firing once with 2 to transfer: input 5 - 2 = 3, output 0 + 2 = 2, while
            // StartingTokens stays 5 since firing only changes running tokens.
            Assert.Equal(3, input.RunningTokens);
            Assert.Equal(2, output.RunningTokens);
            Assert.Equal(5, input.StartingTokens);
        }

        [Fact]
        public void TransitionFiresOnlyWhenInputsHoldAndOutputsStayWithinMaxTokens()
        {
            transition.TokensToTransfer = 2;
            input.StartingTokens = 1;
            graph.Start();
            // 1 token held is fewer than the 2 to transfer, so CanGiveTokens fails.
            Assert.False(transition.CanFire);
            Assert.False(graph.CanFire);
            graph.Stop();

            input.StartingTokens = 2;
            output.StartingTokens = 9;
            output.MaxTokens = 10;
            graph.Start();
            // The input can give 2, but 9 + 2 = 11 exceeds MaxTokens 10, so the output blocks
            // firing.
            Assert.False(transition.CanFire);
            graph.Stop();

            output.StartingTokens = 8;
            graph.Start();
            // 8 + 2 = 10 is within the limit; after firing input holds 0 and output 10, so both
            // sides block further firing.
            Assert.True(graph.CanFire);
            graph.FireAllTransitions();
            Assert.Equal(10, output.RunningTokens);
            Assert.Equal(0, input.RunningTokens);
            Assert.False(graph.CanFire);
        }

        [Fact]
        public void ResetAndRestartBeginFromTheStartingTokens()
        {
            input.StartingTokens = 4;
            graph.Start();
            graph.FireAllTransitions();
            graph.Reset();
            Assert.Equal(4, input.RunningTokens);
            Assert.Equal(0, output.RunningTokens);

            graph.FireAllTransitions();
            graph.Stop();
            // After Stop, CurrentTokens returns StartingTokens, so it reads 4 whatever the firing
            // did.
            Assert.Equal(4, input.CurrentTokens);
            graph.Start();
            // Start resets each place, so the run begins again from 4 and 0.
            Assert.Equal(4, input.RunningTokens);
            Assert.Equal(0, output.RunningTokens);
        }

        [Fact]
        public void InvalidatingAPlaceInvalidatesItsArcsAndDeleteArcDisconnectsIt()
        {
            // The first arc added, from input to the transition.
            Arc arc = graph.Arcs[0];
            bool arcInvalidated = false;
            arc.Invalidated += () => arcInvalidated = true;

            input.Invalidate();

            Assert.True(arcInvalidated);
            // Invalidate only notifies listeners; the transition stays joined to the place until
            // DeleteArc.
            Assert.True(transition.IsConnectedToPlace(input));
            graph.DeleteArc(arc);
            Assert.False(transition.IsConnectedToPlace(input));
            Assert.DoesNotContain(arc, graph.Arcs);
        }
    }
}
