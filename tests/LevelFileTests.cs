/*
 * Sends a LevelIO through a binary round trip and loads it for play and for the editor, checking
 * how the four placed machines are split. In the game, only the entry flagged true stays placed;
 * the rest become menu items counted per ID. The editor keeps every entry placed and lists the
 * given IDs with an unlimited count.
 */
using System;
using System.Linq;
using System.Windows;
using GeneralTools;
using LevelDefinition;
using Xunit;
using Condition = LevelDefinition.Condition;

namespace MachineBuilder.Tests
{
    public class LevelFileTests
    {
        [Fact]
        public void LevelFileLoadsForGameAndEditor()
        {
            Guid locked = Guid.NewGuid(), free = Guid.NewGuid();
            Condition task = new Condition();
            // The only task is condition 1 with value 0, on the second entry; it comes back as the
            // free menu item's Pair (1, 0).
            task.setConditionToMachine(1, 0);
            LevelIO written = new LevelIO
            {
                Description = "Open the door", Gravity = new Point(0, 9),
                AllMachinesInLevel = new[]
                {
                    new ForGameInfo(locked, new Condition(), new Point(1, 2), 1, 1, true),
                    new ForGameInfo(free, task, new Point(), 1, 1, false),
                    new ForGameInfo(locked, new Condition(), new Point(), 1, 1, false),
                    new ForGameInfo(free, new Condition(), new Point(), 1, 1, false),
                },
            };
            // Loading the deserialized copy tests the serialization and both loaders together.
            LevelIO read = SignalMachineTests.RoundTrip(written);

            Level game = LevelsForGameManager.load(read);
            Assert.Equal("Open the door", game.Description);
            Assert.Equal(new Point(0, 9), game.Gravity);
            Assert.False(game.Editable);
            Assert.Equal(new Point(1, 2), game.InGameMT.Single().Position);
            // Three unflagged entries become two menu items: free appears twice, giving Count 2,
            // and locked once, giving Count 1.
            Assert.Equal(2, game.InMenuMT.Length);
            ForMenuInfo freeInMenu = game.InMenuMT.Single(m => m.ID == free);
            Assert.Equal(2, freeInMenu.Count);
            Pair<int, int> goal = (Pair<int, int>)freeInMenu.Task.Single().AdditionalInformations;
            Assert.Equal(new[] { 1, 0 }, new[] { goal.FirstValue, goal.SecondValue });
            ForMenuInfo lockedInMenu = game.InMenuMT.Single(m => m.ID == locked);
            Assert.Equal(1, lockedInMenu.Count);
            Assert.Empty(lockedInMenu.Task);

            Level editor = LevelsForEditorManager.load(new[] { locked, free }, read);
            Assert.True(editor.Editable);
            Assert.Equal(4, editor.InGameMT.Length);
            // The editor's menu follows the ID array passed in, in that order, not the entries in
            // the file.
            Assert.Equal(new[] { locked, free }, editor.InMenuMT.Select(m => m.ID));
            Assert.All(editor.InMenuMT, m => Assert.Equal(float.PositiveInfinity, m.Count));
        }
    }
}
