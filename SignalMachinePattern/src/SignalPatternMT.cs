/*
 * Turns a stored signal-machine definition into a runnable type, SignalPatternMT, and creates live
 * machines, SignalPatternM, from that type. The type resolves signal indices to names and compiles
 * each state's commands through CodeCheckUp into a Program. It also keeps the initial variables,
 * state and sent signals that every instance copies. On logicalUpdate an instance picks one
 * accepted signal that is currently met and runs the program for it. The effects the program
 * requests are queued and applied in logicBeforePhysicalUpdate, and logicAfterPhysicalUpdate
 * refreshes the signal visuals. Instances see each other's sent signals through the static
 * registry in SignalPatternAM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MachineDefinition;
using SignalLogic;
using System.Windows;
using GeneralTools;

namespace SignalMachinePattern
{
    public class SignalPatternMT : IMachineType
    {

        List<IMachineType> additionalParts;
        
        /// <summary>
        /// Maps each state index to the names of the signals that state reacts to, in program
        /// order. The entry "no signal" appears when a command has SignalID -1.
        /// </summary>
        Dictionary<int, String[]> initAcceptedSignals;
        /// <summary>
        /// Maps a signal name to its pattern. Names must be unique, because Dictionary.Add throws
        /// on a duplicate key while loading.
        /// </summary>
        Dictionary<String, SignalPattern> allAcceptedSignals;
        Dictionary<String, SignalPattern> allSentSignals;

        IAbstractMachine parent;
        String[] statesNames;
        Guid id;
        String episode;
        int initState;
        String[] initSentSignals;
        int[] initIntVars;
        String[] initStringVars;
        Program loadedProgram;

        public IAbstractMachine Parent
        {
            get { return parent; }
        }

        public String[] StatesNames
        {
            get { return statesNames; }
        }

        public Guid ID
        {
            get { return id; }
        }

        public String Episode
        {
            get { return episode; }
        }

        public SignalPatternMT(SignalLogicWrapper pattern, IAbstractMachine parent)
        {
            additionalParts = new List<IMachineType>();
            initAcceptedSignals = new Dictionary<int, string[]>();
            allAcceptedSignals = new Dictionary<string, SignalPattern>();
            allSentSignals = new Dictionary<string, SignalPattern>();
            this.parent = parent;
            CodeCheckUp checker = new CodeCheckUp();
            id = pattern.MachineID;
            episode = pattern.Episode;
            String checkMessage = null;
            //loading additional parts
            for (int i = 0; i < parent.AdditionalParts.Count; i++)
            {
                // Parts are paired by position: the i-th part of the parent machine kind loads the
                // i-th saved part. Both lists must therefore be in the same order, and
                // pattern.AdditionalParts needs at least as many entries.
                additionalParts.Add(parent.AdditionalParts[i].loadMT(pattern.AdditionalParts[i]));
            }
            //takeover the signals
            foreach (RealSignal signal in pattern.AcceptedSignals)
            {
                allAcceptedSignals.Add(signal.Name, signal.Definition);
            }
            foreach (RealSignal signal in pattern.SentSignals)
            {
                allSentSignals.Add(signal.Name, signal.Definition);
            }
            String acceptedSignalName;
            //loaing and checking up changes of program
            {

                List<String> acceptedSignalsInState = new List<String>();
                {
                    // The Program receives its state count up front, and addStateCode then fills
                    // it one state index at a time.
                    Program codeProgram = new Program(pattern.Program.Length);
                    statesNames = new String[pattern.Program.Length];
                    //loading code states
                    for (int state = 0; state < pattern.Program.Length; state++)
                    {
                        statesNames[state] = pattern.Program[state].Name;
                        // One list is reused for all states. ToArray copies it, so clearing it for
                        // the next state leaves the arrays already stored unchanged.
                        acceptedSignalsInState.Clear();
                        Dictionary<String, Command> codeOfState = new Dictionary<String, Command>();
                        //cheking and loading commands for accepted signals
                        foreach (SignalCode commandForSig in pattern.Program[state].AcceptedSignals)
                        {
                            // SignalID -1 marks the command that runs when nothing is received.
                            // Any other value indexes pattern.AcceptedSignals; for example,
                            // SignalID 2 takes the name of the third accepted signal.
                            if (commandForSig.SignalID == -1)
                                acceptedSignalName = "no signal";
                            else
                                acceptedSignalName = pattern.AcceptedSignals[commandForSig.SignalID].Name;
                            // checkAndSave receives the variable tables and the state to switch
                            // to, and returns the compiled Command. Add throws if a state holds
                            // two commands for the same signal name.
                            codeOfState.Add
                            (
                                acceptedSignalName,
                                checker.checkAndSave(commandForSig.Code, pattern.StringVars, pattern.IntVars, commandForSig.NumberOfStateToSet, true, ref checkMessage)
                            );
                            acceptedSignalsInState.Add(acceptedSignalName);
                        }
                        codeProgram.addStateCode(state, codeOfState);
                        initAcceptedSignals.Add(state, acceptedSignalsInState.ToArray<String>());
                    }
                    loadedProgram = codeProgram;
                    //loading init values of variables
                    initIntVars = new int[pattern.IntVars.Length];
                    for (int varNum = 0; varNum < pattern.IntVars.Length; varNum++)
                    {
                        initIntVars[varNum] = pattern.IntVars[varNum].InicialValue;
                    }
                    initStringVars = new String[pattern.StringVars.Length];
                    for (int varNum = 0; varNum < pattern.StringVars.Length; varNum++)
                    {
                        initStringVars[varNum] = pattern.StringVars[varNum].InicialValue;
                    }
                    //loading init state and sent signals
                    initState = pattern.FirstSate;
                    initSentSignals = new String[pattern.InitSentSignals.Length];
                    for (int sigNum = 0; sigNum < pattern.InitSentSignals.Length; sigNum++)
                    {
                        // pattern.InitSentSignals holds indices into pattern.SentSignals. They are
                        // stored here as names, because instances look patterns up by name.
                        initSentSignals[sigNum] = pattern.SentSignals[pattern.InitSentSignals[sigNum]].Name;
                    }
                }
            }
        }

        public IMachine createInstance()
        {
            // The instance id is a random double in [0, 1) from one generator shared by all types.
            return new SignalPatternM(this, machineIDGenerator.NextDouble());
        }
        static Random machineIDGenerator = new Random();
        public List<IMachineType> AdditionalParts
        {
            get { return additionalParts; }
        }
        public void startUsing()
        {
            foreach(IMachineType adiPart in additionalParts)
                adiPart.startUsing();
        }

        public void stopUsing()
        {
            foreach (IMachineType adiPart in additionalParts)
                adiPart.stopUsing();
            // Stopping one type empties the registry of all signal machines, not only those this
            // type created.
            SignalPatternAM.unregisterAll();
        }

        public SignalPattern getAcceptedSignalPattern(String signal)
        {
            SignalPattern returnSignal;
            // An unknown name yields the default SignalPattern instead of throwing. addSentSignal
            // tests that result against null.
            allAcceptedSignals.TryGetValue(signal, out returnSignal);
            return returnSignal;
        }

        public SignalPattern getSentSignalPattern(String signal)
        {
            SignalPattern returnSignal;
            allSentSignals.TryGetValue(signal, out returnSignal);
            return returnSignal;
        }

        public String[] getAllAcceptedSignals()
        {
            return allAcceptedSignals.Keys.ToArray<String>();
        }

        public String getAcceptedSignal(int index)
        {
            // Indices follow the key enumeration order of the dictionary, the same order
            // getAllAcceptedSignals returns. getPossibleCondition and allConditionsFulfilled rely
            // on this to turn condition values into names. An out-of-range index gives null, and
            // each call builds a new key array.
            if ((index<0)||(index>=allAcceptedSignals.Keys.Count))
                return null;
            return allAcceptedSignals.Keys.ToArray<String>()[index];
        }

        public int InitState
        {
            get { return initState; }
        }

        public String[] InitSentSignals
        {
            get { return initSentSignals; }
        }

        public int[] InitIntVars
        {
            get { return initIntVars; }
        }

        public String[] InitStringVars
        {
            get { return initStringVars; }
        }

        public string[] getInitAcceptedSignals(int state)
        {
            // A state index at or beyond the loaded state count gets an empty array. A negative
            // index reaches the dictionary indexer and throws KeyNotFoundException.
            if(state<initAcceptedSignals.Count)
                return initAcceptedSignals[state];
            return new String[]{};
        }

        public Program LoadedProgram
        {
            get { return loadedProgram; }
        }
    }
    /// <summary>
    /// One live machine. It runs the shared compiled program against its own variables and state,
    /// and it shows its accepted and sent signals as shapes on its graphic representation.
    /// </summary>
    public class SignalPatternM : ICodeMachine, IMachine
    {

        SignalPatternMT parent;
        List<IMachine> additionalParts = new List<IMachine>();
        List<VisibleInWorld> acceptedSignals = new List<VisibleInWorld>();
        List<VisibleInWorld> sentSignals = new List<VisibleInWorld>();

        /// <summary>
        /// The signal name the program last ran for. hasStarted and condition 1 compare against it.
        /// </summary>
        String lastAcceptedSignal;
        bool sameSignalAccepted;
        /// <summary>
        /// Set when a run throws or does not complete. From then on startProgram does nothing and
        /// logicBeforePhysicalUpdate discards queued effects; no code in this class clears it.
        /// </summary>
        bool cycled;

        /// <summary>
        /// The state seen at the last logicBeforePhysicalUpdate. A difference means the program
        /// changed state, so the accepted-signal shapes must be rebuilt.
        /// </summary>
        int lastState;
        int[] intVar;
        String[] stringVar;
        int state;

        double id;

        /// <summary>
        /// Set by physicalTouch only when the touch hits the Touch signal's shape, and reset in
        /// each logicBeforePhysicalUpdate, so one touch counts for one update.
        /// </summary>
        Nullable<Point> toucherPosition = null;

        IGraphicMachine graphicRepresentation;


        /// <summary>
        /// The goal condition of this machine itself. Number 0 means reaching state conditionValue,
        /// number 1 means the last accepted signal being the one at index conditionValue, and null
        /// means no goal.
        /// </summary>
        Nullable<int> conditionNumber = null;
        Nullable<int> conditionValue = null;

        /// <summary>
        /// Sent-signal changes requested by the program. They are kept apart from programChanges so
        /// they are applied before those.
        /// </summary>
        List<SignalSetter> sentSignalChanges = new List<SignalSetter>();

        /// <summary>
        /// Deferred movement, creation and destruction calls. Each is bound to
        /// graphicRepresentation when it is queued.
        /// </summary>
        List<CallMethodLater> programChanges = new List<CallMethodLater>();

        /// <summary>
        /// The centre of the machine whose sent signal was matched in the latest logicalUpdate.
        /// Program reads of positions -3 and -4 use it.
        /// </summary>
        Nullable<Point> senderPosition = null;

        public List<IMachine> AdditionalParts
        {
            get { return additionalParts; }
        }
        public int[] IntVar
        {
            get { return intVar; }
            set { intVar = value; }
        }
        public String[] StringVar
        {
            get { return stringVar; }
            set { stringVar = value; }
        }
        public int State
        {
            get { return state; }
            set { state = value; }
        }
        public double ID
        {
            get { return id; }
        }
        
        /// <summary>
        /// Applies what the last program run queued, in a fixed order: sent-signal changes first,
        /// then a rebuild of the accepted-signal shapes if the state changed, then the deferred
        /// calls such as move or destroySelf.
        /// </summary>
        public void logicBeforePhysicalUpdate()
        {
            foreach (IMachine part in additionalParts)
                part.logicBeforePhysicalUpdate();
            // Parts still update, but a cycled machine drops everything queued instead of applying
            // it.
            if (cycled)
            {
                programChanges.Clear();
                sentSignalChanges.Clear();
                toucherPosition = null;
                return;
            }
            foreach (SignalSetter setter in sentSignalChanges)
            {
                setter.run();
            }
            sentSignalChanges.Clear();
            // Comparing with lastState catches any state change, including one made through the
            // State setter.
            if (lastState != state)
            { 
                acceptedSignalsActualization();
            }
            lastState = state;
            toucherPosition = null;
            foreach (CallMethodLater method in programChanges)
            {
                method.run();
            }
            programChanges.Clear();
        }

        /// <summary>
        /// Redraws every signal shape after physics, so the shapes follow the machine's new
        /// position.
        /// </summary>
        public void logicAfterPhysicalUpdate()
        {
            foreach(IMachine part in additionalParts)
                part.logicAfterPhysicalUpdate();

            foreach (VisibleInWorld signal in sentSignals)
            {
                    signal.update(graphicRepresentation);
            }
            foreach (VisibleInWorld signal in acceptedSignals)
            {
                    signal.update(graphicRepresentation);
            }
        }

        /// <summary>
        /// Runs the program at most once per call, for the first accepted signal in list order that
        /// is met. Touch is met only if a touch was recorded. Any other signal is met when another
        /// registered machine has an active sent signal of the same name whose shape intersects
        /// this one. If none is met, the "no signal" code runs. Example: accepted signals [Touch,
        /// Alarm], no touch, and machine B sends an overlapping Alarm; the program then runs for
        /// Alarm with senderPosition set to B's centre.
        /// </summary>
        public void logicalUpdate()
        {
            // The sender is cleared first, so reading the sender position fails unless this call
            // matches a sent signal.
            senderPosition = null;
            foreach(IMachine part in additionalParts)
                part.logicalUpdate();
            
            foreach (VisibleInWorld actSignal in acceptedSignals)
            {
                if (actSignal.Name.Equals("Touch"))
                {
                    if (!toucherPosition.HasValue)
                        continue;
                    startProgram("Touch");
                    return;
                }
                else
                {
                    foreach (SignalPatternM actMachine in SignalPatternAM.SignalMachinesInGame)
                    {
                        // Default Equals compares references, so the check skips this machine's
                        // own sent signals.
                        if (!actMachine.Equals(this))
                        {
                            VisibleInWorld senderSignal = 
                                actMachine.sentSignals.FirstOrDefault(e => e.Name == actSignal.Name);

                            if ((senderSignal != null) && graphicRepresentation.intersects(actSignal.Vizualization, senderSignal.Vizualization))
                            {
                                senderPosition = actMachine.graphicRepresentation.getCenterShapePosition();
                                startProgram(actSignal.Name);
                                return;
                            }
                        }
                    }
                }
            }
            startProgram("no signal");
        }

        private void startProgram(String signalName)
        {
            if (cycled)
                return;
            // Computed before the run, so hasStarted, called from inside the program, sees whether
            // this signal differs from the previous one. For example, Touch in two updates in a
            // row gives hasStarted false the second time.
            sameSignalAccepted = signalName.Equals(lastAcceptedSignal);

            try
            {
                // A false result means runProgram stopped before finishing. That result and any
                // exception both mark the machine cycled and report an error on its graphic
                // representation.
                bool complete = parent.LoadedProgram.runProgram(this, signalName);
                if (!complete)
                {
                    cycled = true;
                    graphicRepresentation.reportError("Program of this machine run too long. It might be cycled.");
                }
            }
            catch (Exception e)
            {
                graphicRepresentation.reportError("Program of this machine throw exception: " + e.Message);
                cycled = true;
            }

            // The signal is recorded even after a failed run.
            lastAcceptedSignal = signalName;
        }

        /// <summary>
        /// Copies the initial variables into new arrays, so each instance changes only its own
        /// copy. The sent signals and the starting state are set later, in join.
        /// </summary>
        public SignalPatternM(SignalPatternMT parent, double id)
        {
            this.id = id;
            this.parent = parent;
            foreach (IMachineType adiPart in parent.AdditionalParts)
            {
                additionalParts.Add(adiPart.createInstance());
            }
            //machine state initializaion
            intVar = new int[parent.InitIntVars.Length];
            for (int varNum = 0; varNum < parent.InitIntVars.Length; varNum++)
            {
                intVar[varNum] = parent.InitIntVars[varNum];
            }
            stringVar = new String[parent.InitStringVars.Length];
            for (int varNum = 0; varNum < parent.InitStringVars.Length; varNum++)
            {
                stringVar[varNum] = parent.InitStringVars[varNum];
            }
        }

        /// <summary>
        /// Relies on graphicRepresentation, which join sets, because both actualization methods
        /// draw on it.
        /// </summary>
        public void placeToGame()
        {
            SignalPatternAM.register(this);

            acceptedSignalsActualization();
            sentSignalsActualization();
            
            foreach(IMachine part in additionalParts)
                part.placeToGame();
        }

        /// <summary>
        /// Unregisters the machine first, so other machines stop seeing its sent signals. Then it
        /// removes all of its shapes.
        /// </summary>
        public void removeFromGame()
        {
            SignalPatternAM.unregister(this);
            foreach (VisibleInWorld signal in acceptedSignals)
            {
                    graphicRepresentation.removeVisible(signal.Vizualization);
            }
            foreach (VisibleInWorld signal in sentSignals)
            {
                    graphicRepresentation.removeVisible(signal.Vizualization);
            }
            foreach(IMachine part in additionalParts)
                part.removeFromGame();
        }
        /// <summary>
        /// Only records the toucher's position; the program reacts on the next logicalUpdate. The
        /// touch is ignored when the current state does not accept Touch.
        /// </summary>
        public void physicalTouch(Point touchPosition, Point toucherPosition)
        {
            foreach (IMachine part in additionalParts)
                part.physicalTouch(touchPosition, toucherPosition);
            VisibleInWorld touch = findTouch();
            if (touch == null)
                return;

            if (graphicRepresentation.intersects(touch.Vizualization, touchPosition))
                this.toucherPosition = toucherPosition;
        }

        /// <summary>
        /// The same as the Point overload, but the touch is given as an array of objects that the
        /// graphic side tests for intersection.
        /// </summary>
        public void physicalTouch(Object[] touchPosition, Point toucherPosition)
        {
            foreach (IMachine part in additionalParts)
                part.physicalTouch(touchPosition, toucherPosition);
            VisibleInWorld touch = findTouch();
            if (touch == null)
                return;

            if (graphicRepresentation.intersects(touch.Vizualization, touchPosition))
                this.toucherPosition = toucherPosition;
        }

        private VisibleInWorld findTouch()
        {
            foreach (VisibleInWorld signal in acceptedSignals)
            {
                if (signal.Name.Equals("Touch"))
                    return signal;
            }
            return null;
        }

        /// <summary>
        /// Replaces the accepted-signal shapes with those of the current state. "no signal" has no
        /// shape, so it is skipped.
        /// </summary>
        private void acceptedSignalsActualization()
        {
            foreach (VisibleInWorld actSignal in acceptedSignals)
            {
                graphicRepresentation.removeVisible(actSignal.Vizualization);
            }
            acceptedSignals.Clear();
            VisibleInWorld sig;
            foreach (String signal in parent.getInitAcceptedSignals(state))
            {
                if (!signal.Equals("no signal"))
                {
                    // The names come from the program compiled from these same patterns, so each
                    // name has an accepted pattern.
                    sig = parent.getAcceptedSignalPattern(signal).PutIntoRealWorld(signal, graphicRepresentation);
                    acceptedSignals.Add(sig);
                    graphicRepresentation.addVisible(sig.Vizualization);
                    sig.update(graphicRepresentation);
                }
            }
        }

        /// <summary>
        /// Removes and re-adds the shape of each current sent signal. The list itself stays
        /// unchanged.
        /// </summary>
        private void sentSignalsActualization()
        {
            foreach (VisibleInWorld actSignal in sentSignals)
            {
                graphicRepresentation.removeVisible(actSignal.Vizualization);
            }
            foreach (VisibleInWorld signal in sentSignals)
            {
                    graphicRepresentation.addVisible(signal.Vizualization);
                    signal.update(graphicRepresentation);
            }
        }

        public IGraphicMachine GraphicRepresentation
        {
            get { return graphicRepresentation; }
        }
        /// <summary>
        /// Only the first graphic representation is kept, but every call rebuilds the sent signals
        /// and resets the state from the type's initial values. PutIntoRealWorld below receives the
        /// argument, which shadows the field.
        /// </summary>
        public void join(IGraphicMachine graphicRepresentation)
        {
            if (this.graphicRepresentation == null)
            {
                this.graphicRepresentation = graphicRepresentation;
            }
            foreach (IMachine part in additionalParts)
                part.join(graphicRepresentation);

            //loading init values of machine state
            sentSignals.Clear();
            VisibleInWorld sig;
            foreach (String signal in parent.InitSentSignals)
            {
                   sig = parent.getSentSignalPattern(signal).PutIntoRealWorld(signal, graphicRepresentation);
                   sentSignals.Add(sig);
            }
            state = parent.InitState;

        }

        public int possibleConditionsCount()
        {
            // Indexes 0 and 1 are this machine's own conditions; additional parts' conditions
            // follow from index 2, each part's in turn.
            int returnValue = 2;//get into state, sent signal
            foreach (IMachine part in additionalParts)

                returnValue += part.possibleConditionsCount();
            return returnValue;
        }

        /// <summary>
        /// A negative index or one beyond all parts gives an empty HeadedValues.
        /// </summary>
        public HeadedValues getPossibleCondition(int index)
        {
            if (index < 0)
                return new HeadedValues();
            switch (index)
            {
                case 0:
                    return new HeadedValues("Get into state:", parent.StatesNames);
                case 1:
                    // The value for "no signal" is one past the last accepted signal. For example,
                    // with signals [Alarm, Touch], value 0 is Alarm, 1 is Touch and 2 is "no
                    // signal"; allConditionsFulfilled decodes them the same way.
                    List<String> valuesList = new List<String>(parent.getAllAcceptedSignals());
                    valuesList.Add("no signal");
                    return new HeadedValues("Accept signal:", valuesList.ToArray<String>());
                // Index 2 or more belongs to the additional parts, so this machine's two
                // conditions are subtracted first.
                default:
                    index -= 2;
                    int countFromPart;
                    foreach(IMachine part in additionalParts)
                    {
                        countFromPart = part.possibleConditionsCount();
                        if(index < countFromPart)
                        {
                            return part.getPossibleCondition(index);
                        }
                        index -= countFromPart;
                    }
                    return new HeadedValues();
            }
        }

        /// <summary>
        /// setCondition keeps at most one goal, so this machine's own condition decides alone when
        /// it is set. Otherwise every part must be fulfilled, and with no parts and no goal the
        /// result is true.
        /// </summary>
        public bool allConditionsFulfilled()
        {
            // A null conditionNumber compares unequal to both 0 and 1, so an unset goal falls
            // through to the parts.
            if (conditionNumber == 0)
                return conditionValue == state;
            if (conditionNumber == 1)
                return (conditionValue != null)
                    && lastAcceptedSignal.Equals(conditionValue == parent.getAllAcceptedSignals().Length
                        ? "no signal" : parent.getAcceptedSignal((int)conditionValue));

            bool returnValue = true;
            foreach (IMachine part in additionalParts)
                returnValue = returnValue && part.allConditionsFulfilled();
            return returnValue;
        }

        public void setCondition(int condition, int value)
        {
            // A machine has one goal, so a part's earlier condition goes as well.
            unsetAllConditions();
            if (condition < 0)
                return;

            // Value 0 is used as a state index and value 1 as an index into the list built for
            // getPossibleCondition(1). The range is not checked here.
            if (condition < 2)
            {
                conditionNumber = condition;
                conditionValue = value;
                return;
            }

            // Numbered as in getPossibleCondition: past this machine's two conditions, and only
            // the matching part gets the condition.
            condition -= 2;
            int countFromPart;
            foreach(IMachine part in additionalParts)
            {
                countFromPart = part.possibleConditionsCount();
                if (condition < countFromPart)
                {
                    part.setCondition(condition, value);
                    return;
                }
                else
                {
                    condition -= countFromPart;
                }
            }
        }

        public void unsetAllConditions()
        {
            conditionNumber = null;
            conditionValue = null;
            foreach (IMachine part in additionalParts)
            {
                part.unsetAllConditions();
            }
        }

        public bool hasAnyConditionSet()
        {
            // Both fields are needed, and setCondition always sets them together.
            if ((conditionNumber != null) && (conditionValue != null))
                return true;
            foreach (IMachine part in additionalParts)
            {
                if (part.hasAnyConditionSet())
                    return true;
            }
            return false;
        }

        public Pair<int, int> getSetCondition()
        {
            if ((conditionNumber != null) && (conditionValue != null))
                return new Pair<int, int>(
                    (int)conditionNumber,
                    (int)conditionValue
                    );
            // A part's condition is given back in this machine's numbering, as setCondition takes it.
            int shift = 2;
            foreach (IMachine part in additionalParts)
            {
                if (part.hasAnyConditionSet())
                    return new Pair<int, int>(shift + part.getSetCondition().FirstValue, part.getSetCondition().SecondValue);
                shift += part.possibleConditionsCount();
            }
            return null;
        }

        /// <summary>
        /// Negative positions name built-in read-only values: -1 and -2 give this machine's X and
        /// Y, -3 and -4 give the sender's centre X and Y, and anything else gives 0. Math.Round
        /// rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public int getReadOnlyIntVar(int position)
        {
            // A sender exists only when this update's logicalUpdate matched another machine's sent
            // signal. Otherwise an error is reported and 0 is returned.
            if (position == -3 || position == -4)
            {
                if(senderPosition == null)
                {
                    graphicRepresentation.reportError("Program of this machine tried to get position of sender, when no signal is accepted.");
                    return 0;
                }
            }
            switch (position)
            {
                case -1:
                    return (int)Math.Round(graphicRepresentation.getPosition().X);
                case -2:
                    return (int)Math.Round(graphicRepresentation.getPosition().Y);
                case -3:
                    return (int)Math.Round(((Point)senderPosition).X);
                case -4:
                    return (int)Math.Round(((Point)senderPosition).Y);
                default:
                    return 0;
            }
        }

        public bool isFalling()
        {
            return !graphicRepresentation.standsOnGround();
        }

        /// <summary>
        /// True when the current run's signal differs from the one before it, including the first
        /// run after a different signal.
        /// </summary>
        public bool hasStarted()
        {
            return !sameSignalAccepted;
        }

        public bool verticallyFlipped()
        {
           return  graphicRepresentation.verticallyFlipped();
        }

        public bool horizontallyFlipped()
        {
            return graphicRepresentation.horizontallyFlipped();
        }

        /// <summary>
        /// The change is only queued; it appears in logicBeforePhysicalUpdate and is dropped if the
        /// machine becomes cycled first.
        /// </summary>
        public void setSentSignal(string sentSignalName)
        {
            sentSignalChanges.Add(new SignalSetter(addSentSignal, sentSignalName));
        }

        public void unsetSentSignal(string sentSignalName)
        {
            sentSignalChanges.Add(new SignalSetter(removeSentSignal, sentSignalName));
        }

        /// <summary>
        /// Checks in order whether the name is already active, whether a sent pattern with that
        /// name exists, and whether placing it produced a signal. Each failure reports an error and
        /// leaves the list unchanged.
        /// </summary>
        private void addSentSignal(String sentSignalName)
        {
            
            foreach (VisibleInWorld actSignal in sentSignals)
            {
                if (actSignal.Name.Equals(sentSignalName))
                {
                    graphicRepresentation.reportError("Program of this machine tried to set already used sent signal.");
                    return;
                }
            }
            if (parent.getSentSignalPattern(sentSignalName) == null)
            {
                if ("Touch".Equals(sentSignalName))
                    graphicRepresentation.reportError("Program of this machine tried to set already used sent signal.");
                else
                    graphicRepresentation.reportError("Program of this machine tried to set undefined sent signal.");
                return;
            }
            VisibleInWorld newSig = parent.getSentSignalPattern(sentSignalName).PutIntoRealWorld(sentSignalName, graphicRepresentation);
            if (newSig == null)
            {
                graphicRepresentation.reportError("Program of this machine tried to set non-existet sent signal.");
                return;
            }
            sentSignals.Add(newSig);
            graphicRepresentation.addVisible(newSig.Vizualization);
            newSig.update(graphicRepresentation);
        }

        private void removeSentSignal(String sentSignalName)
        {
            // Iterates over a copy while it removes from sentSignals, and only the first match is
            // removed.
            List<VisibleInWorld> actSentSignals = new List<VisibleInWorld>(sentSignals);
            foreach (VisibleInWorld actSignal in actSentSignals)
            {
                if (actSignal.Name.Equals(sentSignalName))
                {
                    graphicRepresentation.removeVisible(actSignal.Vizualization);
                    sentSignals.Remove(actSignal);
                    return;
                }
            }
            if("Touch".Equals(sentSignalName))
                graphicRepresentation.reportError("Touch signal cannot be unset.");
            else
                graphicRepresentation.reportError("Program of this machine tried to unset inactive sent signal.");
        }

        public void setPicture(int index)
        {
            graphicRepresentation.setPicture(index);
        }

        public void destroySelf()
        {
            // Queued so the machine is destroyed only after the current run, once sent-signal
            // changes have been applied.
            programChanges.Add(new CallParamethlessMethod(graphicRepresentation.destroySelf));
        }

        public void createMachine(string id, int positionX, int positionY, int direction, int force)
        {
            Guid machineID;
            // A malformed id is reported at once, while a valid creation waits for
            // logicBeforePhysicalUpdate.
            if (!Guid.TryParse(id, out machineID))
            {
                graphicRepresentation.reportError("Program of this machine tried to create machine with invalid id.");
                return;
            }
            programChanges.Add(new CallManyParametersMethod(graphicRepresentation.addMachine, machineID, positionX, positionY, direction, force));
        }

        public void move(int direction, int force)
        {
            programChanges.Add(new CallTwoIntegersMethod(graphicRepresentation.move, direction, force));
        }

        public void push(int direction, int force)
        {
            programChanges.Add(new CallTwoIntegersMethod(graphicRepresentation.push, direction, force));
        }
    }

    /// <summary>
    /// A deferred call stored in programChanges. logicBeforePhysicalUpdate runs each one and then
    /// clears the list.
    /// </summary>
    interface CallMethodLater
    {
        void run();
    }

    struct CallParamethlessMethod : CallMethodLater
    {
        ParamethlessMethod method;
        public CallParamethlessMethod(ParamethlessMethod method)
        {
            this.method = method;
        }
        public void run()
        {
            method();
        }
    }

    /// <summary>
    /// The integers are stored when the call is queued, so later variable changes in the same run
    /// do not alter it.
    /// </summary>
    struct CallTwoIntegersMethod : CallMethodLater
    {
        TwoIntegersMethod method;
        int firstParameter;
        int secondParameter;
        public CallTwoIntegersMethod(TwoIntegersMethod method, int firstParameter,int secondParameter)
        {
            this.method = method;
            this.firstParameter = firstParameter;
            this.secondParameter = secondParameter;
        }
        public void run()
        {
            method(firstParameter, secondParameter);
        }
    }

    /// <summary>
    /// Holds the parsed machine id, the position, the direction and the force until the queued
    /// creation runs.
    /// </summary>
    struct CallManyParametersMethod : CallMethodLater
    {
        ManyParametersMethod method;
        Guid firstParameter;
        int secondParameter;
        int thirdParameter;
        int fourthParameter;
        int fifthParameter;
        public CallManyParametersMethod(ManyParametersMethod method, Guid firstParameter, int secondParameter
            ,int thirdParameter, int fourthParameter, int fifthParameter)
        {
            this.method = method;
            this.firstParameter = firstParameter;
            this.secondParameter = secondParameter;
            this.thirdParameter = thirdParameter;
            this.fourthParameter = fourthParameter;
            this.fifthParameter = fifthParameter;
        }
        public void run()
        {
            method(firstParameter, secondParameter, thirdParameter, fourthParameter, fifthParameter);
        }
    }

    /// <summary>
    /// A queued addSentSignal or removeSentSignal call with its signal name. It lives in its own
    /// queue, which runs before programChanges.
    /// </summary>
    struct SignalSetter
    {
        SignalSetting method;
        String parameter;
        public SignalSetter(SignalSetting method, String parameter)
        {
            this.method = method;
            this.parameter = parameter;
        }
        public void run()
        {
            method(parameter);
        }
    }

    delegate void ParamethlessMethod();
    delegate void SignalSetting(String sentSignalName);
    delegate void TwoIntegersMethod(int firstParameter, int secondParameter);
    delegate void ManyParametersMethod(Guid firstParameter, int secondParameter,int thirdParameter, int fourthParameter, int fifthParameter);
}
