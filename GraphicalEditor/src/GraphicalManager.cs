/*
 * Supplies editors labelled "Graphic", wrapping whichever machine is passed in with a WPF-based
 * editor.
 */
using EditorDefinition;
using MachineDefinition;

namespace GraphicalEditor
{
    public class GraphicalManager : AbstractEditor
    {

        public GraphicalManager()
            : base()
        {
            edditingClass = "Graphic";
        }

        public override IEditor loadEditor(IAbstractMachine editedAM)
        {
            // Builds a new editor on every call; none is cached or reused.
            return new GraphicalWPFEditor(editedAM);
        }




    }

}
