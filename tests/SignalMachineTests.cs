/*
 * Builds signal-machine logic the way the editor saves it and loads it into machine types through
 * one shared SignalPatternAM. The tests place machines on FakeGraphicMachine objects, step them,
 * and compare the recorded calls. One step is logicalUpdate followed by logicBeforePhysicalUpdate.
 * Other tests send the logic through BinaryFormatter with MachineFileBinder, or check the
 * condition lists that level goals use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using GraphicIO;
using MachineDefinition;
using SignalLogic;
using SignalMachinePattern;
using Xunit;

namespace MachineBuilder.Tests
{
    /// <summary>
    /// One class, so its tests run one after another: placed machines share SignalPatternAM's
    /// static registry, which each test empties first.
    /// </summary>
    public class SignalMachineTests
    {
        /// <summary>
        /// This is the one abstract machine that every test loads its types from; Logic stores its
        /// ID as AbstrackMachineID.
        /// </summary>
        static readonly SignalPatternAM am = new SignalPatternAM();
        static readonly Guid created = Guid.NewGuid();
        /// <summary>
        /// Calls each script action once; the second create uses "x", which is not a Guid, and it
        /// yields the invalid-id error instead of a create entry.
        /// </summary>
        static readonly string allCalls = "move(a, 2)\npush(3, a + 1)\ncreate(\"" + created + "\", 1, 2, 3, 4)\n"
            + "create(\"x\", 0, 0, 0, 0)\nsetPicture(2)\nsetSentSignal(s)\nunsetSentSignal(\"ready\")\ndestroyYourself()";

        /// <summary>
        /// A machine as the signal editor saves it: states "idle" and "done", variables a = 5 and
        /// s = "go", accepted signal "go", sent signals "go" and "ready"; in both states "no signal"
        /// runs noSignal and "go" runs onGo (when given), then the machine goes to toState.
        /// </summary>
        static SignalLogicWrapper Logic(string noSignal, string onGo, int toState, params int[] initSent)
        {
            // A Func, so each state gets its own new array of SignalCode objects; codes that are
            // null are dropped, so a state may hold only the "no signal" code, or none.
            Func<SignalCode[]> codes = () => new[]
            {
                new SignalCode { SignalID = -1, Code = noSignal, NumberOfStateToSet = toState },
                new SignalCode { SignalID = 0, Code = onGo, NumberOfStateToSet = toState },
            }.Where(c => c.Code != null).ToArray();
            return new SignalLogicWrapper
            {
                MachineID = Guid.NewGuid(), AbstrackMachineID = am.ID, Episode = "signalPattern",
                AdditionalParts = new MachineLogicWrapper[0],
                IntVars = new[] { new Variable<int>("a", 5) }, StringVars = new[] { new Variable<string>("s", "go") },
                AcceptedSignals = new[] { Signal("go") }, SentSignals = new[] { Signal("go"), Signal("ready") },
                Program = new[] { new State("idle") { AcceptedSignals = codes() }, new State("done") { AcceptedSignals = codes() } },
                InitSentSignals = initSent,
            };
        }

        static RealSignal Signal(string name)
        {
            // The single part's shape path is the signal's name, which FakeGraphicMachine prints,
            // as in "show go".
            SignalPart part = new SignalPart(new VectorImageShape(name), new SolidColorPaint(255, 0, 0, 0), new Point(), 0);
            return new RealSignal(name) { Definition = new SignalPattern { SimplePartsOfSignal = new[] { part } } };
        }

        static SignalPatternM Place(IMachineType type, FakeGraphicMachine graphic)
        {
            SignalPatternM machine = (SignalPatternM)type.createInstance();
            machine.join(graphic);
            machine.placeToGame();
            // Clearing after placeToGame leaves only the calls made by later steps.
            graphic.Calls.Clear();
            return machine;
        }

        /// <summary>
        /// The order matters to the asserts: the error and picture entries appear after
        /// logicalUpdate, while signals, moves, creation and destruction reach the graphic only in
        /// logicBeforePhysicalUpdate.
        /// </summary>
        static void Step(IMachine machine)
        {
            machine.logicalUpdate();
            machine.logicBeforePhysicalUpdate();
        }

        static List<string> Run(IMachineType type)
        {
            // Emptying the registry first keeps machines placed by earlier tests from sending
            // signals to this one.
            SignalPatternAM.unregisterAll();
            FakeGraphicMachine graphic = new FakeGraphicMachine();
            Step(Place(type, graphic));
            return graphic.Calls;
        }

        internal static T RoundTrip<T>(T written, SerializationBinder binder = null)
        {
            BinaryFormatter formatter = new BinaryFormatter { Binder = binder };
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, written);
            // Rewinding lets Deserialize read from the start; with a null binder the formatter
            // resolves types itself.
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }

        [Fact]
        public void MachineRunsItsScript()
        {
            SignalPatternAM.unregisterAll();
            FakeGraphicMachine graphic = new FakeGraphicMachine();
            SignalPatternM machine = Place(am.loadMT(Logic(allCalls, null, 1, 1)), graphic);
            machine.logicalUpdate();
            // setPicture(2) leaves no entry of its own; the picture entry carries 1, the state
            // that the code moves the machine to.
            Assert.Equal(new[] { "error Program of this machine tried to create machine with invalid id.", "picture 1" }, graphic.Calls);
            machine.logicBeforePhysicalUpdate();
            // The script runs move, push, create, setPicture, the signal calls, then destroy, yet
            // the signal entries come first; a = 5 gives move 5 2 and push 3 6.
            Assert.Equal(new[] { "error Program of this machine tried to create machine with invalid id.", "picture 1",
                "show go", "hide ready", "move 5 2", "push 3 6", "create " + created + " 1 2 3 4", "destroy" }, graphic.Calls);
            Assert.Equal(1, machine.State);
        }

        [Fact]
        public void AcceptsSentSignalOfAnotherMachineOnly()
        {
            SignalPatternAM.unregisterAll();
            IMachineType type = am.loadMT(Logic("setPicture(1)", "move(senderX, senderY)", 0, 0));
            FakeGraphicMachine graphic = new FakeGraphicMachine();
            SignalPatternM machine = Place(type, graphic);
            // Alone in the game, the machine ignores the "go" it sends itself and runs the
            // no-signal code, which records picture 0.
            Step(machine);
            // The second machine sits at (10, 20) and is never stepped; the first machine's next
            // step runs onGo with that sender position, giving move 10 20, and records no picture
            // entry.
            Place(type, new FakeGraphicMachine { Position = new Point(10, 20) });
            Step(machine);
            Assert.Equal(new[] { "picture 0", "move 10 20" }, graphic.Calls);
        }

        [Fact]
        public void EndlessLoopIsStoppedAfterItsTime()
        {
            SignalPatternAM.unregisterAll();
            FakeGraphicMachine graphic = new FakeGraphicMachine();
            SignalPatternM machine = Place(am.loadMT(Logic("move(1, 1) while 1 = 1 do a := a + 1 end", null, 1)), graphic);
            Step(machine);
            Step(machine);
            // Two steps leave one entry: neither the move before the loop nor anything from the
            // second step reaches the graphic.
            Assert.Equal(new[] { "error Program of this machine run too long. It might be cycled." }, graphic.Calls);
        }

        [Theory]
        [InlineData("a := (3) move(a, 0)", "move 3 0")]
        [InlineData("a := 2*(3) move(a, 0)", "move 6 0")]
        [InlineData("a := 1 + (2) move(a, 0)", "move 3 0")]
        [InlineData("a := 2 if (a = 2) then move(a, 0) end", "move 2 0")]
        [InlineData("if (falling) then move(1, 0) end", "move 1 0")]
        public void BracketAroundSingleOperand(string script, string call)
        {
            // Each script must parse with its bracketed operand and give exactly the one call.
            Assert.Equal(new[] { call }, Run(am.loadMT(Logic(script, null, 0))));
        }

        [Theory]
        [InlineData("if -2 + \"\" = \"-2\" then move(1, 0) end")]
        [InlineData("if \"\" + -2 = \"-2\" then move(1, 0) end")]
        public void NegativeNumberInStringExpression(string script)
        {
            // -2 joined to an empty string on either side must give the text "-2".
            Assert.Equal(new[] { "move 1 0" }, Run(am.loadMT(Logic(script, null, 0))));
        }

        [Fact]
        public void LogicFileLoadsToSameMachineType()
        {
            SignalLogicWrapper written = Logic(allCalls, "move(senderX, 0)", 1, 1);
            // Written as the concrete SignalLogicWrapper, but read back typed as
            // MachineLogicWrapper through MachineFileBinder.
            MachineLogicWrapper read = RoundTrip<MachineLogicWrapper>(written, new MachineFileBinder());
            Dictionary<Guid, IAbstractMachine> allAbstractMachines = new Dictionary<Guid, IAbstractMachine> { { am.ID, am } };
            SignalPatternMT first = (SignalPatternMT)am.loadMT(written);
            // The abstract machine is found by the ID read from the file, through a dictionary
            // keyed by ID.
            SignalPatternMT second = (SignalPatternMT)allAbstractMachines[read.AbstrackMachineID].loadMT(read);
            Assert.Equal(first.ID, second.ID);
            Assert.Equal(first.Episode, second.Episode);
            Assert.Equal(first.StatesNames, second.StatesNames);
            Assert.Equal(first.getInitAcceptedSignals(0), second.getInitAcceptedSignals(0));
            Assert.Equal(first.InitSentSignals, second.InitSentSignals);
            Assert.Equal(first.InitIntVars, second.InitIntVars);
            Assert.Equal(first.InitStringVars, second.InitStringVars);
            // Run empties the registry before each run, so both types start alone and their call
            // lists can be compared.
            Assert.Equal(Run(first), Run(second));
        }

        [Fact]
        public void LogicFileRefusesTypesItNeverHolds()
        {
            // The binder refuses a Uri and a Variable of Version with SerializationException,
            // while the int and string variables in the test above pass.
            Assert.Throws<SerializationException>(() => RoundTrip(new Uri("http://example.org/"), new MachineFileBinder()));
            Assert.Throws<SerializationException>(() => RoundTrip(new Variable<Version>("v", new Version(1, 0)), new MachineFileBinder()));
        }

        [Fact]
        public void MachineGoalsFollowStateAndAcceptedSignal()
        {
            SignalPatternAM.unregisterAll();
            IMachineType type = am.loadMT(Logic("setPicture(1)", "move(senderX, senderY)", 1, 0));
            SignalPatternM machine = Place(type, new FakeGraphicMachine());
            // Condition 0 with value 1 asks for state 1; the machine starts in state 0, and one
            // no-signal step moves it to state 1.
            machine.setCondition(0, 1);
            Assert.False(machine.allConditionsFulfilled());
            Step(machine);
            Assert.True(machine.allConditionsFulfilled());
            // Condition 1 with value 0 is an accepted-signal goal; it stays unmet until another
            // machine is placed and the next step runs the onGo code.
            machine.setCondition(1, 0);
            Assert.False(machine.allConditionsFulfilled());
            Place(type, new FakeGraphicMachine());
            Step(machine);
            Assert.True(machine.allConditionsFulfilled());
        }

        /// <summary>
        /// Conditions 0 and 1 are the machine's own, then come each additional part's in turn.
        /// </summary>
        [Fact]
        public void AdditionalPartsConditionsFollowOwnTwo()
        {
            SignalPatternAM outer = new SignalPatternAM();
            outer.AdditionalParts.AddRange(new[] { am, am });
            SignalLogicWrapper logic = Logic(null, null, 0);
            // One logic wrapper for each of the two additional parts of type am.
            logic.AdditionalParts = new[] { Logic(null, null, 0), Logic(null, null, 0) };
            SignalPatternM machine = (SignalPatternM)outer.loadMT(logic).createInstance();
            machine.join(new FakeGraphicMachine());
            // The headings come three times in turn: first the machine's own state and signal
            // conditions, then each part's.
            Assert.Equal(Enumerable.Repeat(new[] { "Get into state:", "Accept signal:" }, 3).SelectMany(h => h),
                Enumerable.Range(0, machine.possibleConditionsCount()).Select(i => machine.getPossibleCondition(i).Head));
            foreach (int condition in new[] { 2, 4 })
            {
                machine.setCondition(condition, 1);
                // Setting condition 4 clears the first part's condition set by 2, so the machine
                // and its parts hold one condition at a time, and getSetCondition returns it by
                // its overall index.
                Assert.Equal(new[] { condition == 2, condition == 4 }, machine.AdditionalParts.Select(p => p.hasAnyConditionSet()));
                Assert.Equal(condition, machine.getSetCondition().FirstValue);
            }
        }

        [Fact]
        public void NoSignalGoalHoldsAfterNoSignalRunOnly()
        {
            SignalPatternAM.unregisterAll();
            IMachineType type = am.loadMT(Logic("setPicture(1)", "move(senderX, senderY)", 0, 0));
            SignalPatternM machine = Place(type, new FakeGraphicMachine());
            // The value is the index of "no signal" among condition 1's values, looked up rather
            // than written as a fixed number.
            machine.setCondition(1, Array.IndexOf(machine.getPossibleCondition(1).Values, "no signal"));
            Step(machine);
            Assert.True(machine.allConditionsFulfilled());
            Place(type, new FakeGraphicMachine());
            Step(machine);
            // Once another machine sends "go", the step runs onGo instead, and the goal no longer
            // holds.
            Assert.False(machine.allConditionsFulfilled());
        }
    }
}
