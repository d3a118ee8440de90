using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using NetworkModel;
using AvalonDock;

namespace SignalPatternEditor
{
    /// <summary>
    /// Receiving the data from node to edit, then convert to states can be editable or not .
    /// </summary>
    class ProgramStateConverter : IValueConverter
    {
        /// <summary>
        /// Convert the data from OneWayToSource
        /// </summary>
        /// <param name="value">ConnectionViewModel-type value that comes from node</param>
        /// <param name="targetType">-</param>
        /// <param name="parameter">Dictionary< string , Dictionary<string , DockableContent > >,
        /// whose string is key, node name and s name</param>
        /// <param name="culture">-</param>
        /// <returns>Editable or not</returns>
        public object Convert( object value , Type targetType , object parameter , CultureInfo culture )
        {
            // It is irregular timing if node doesn't give the data.
            if ( ! ( value is ConnectionViewModel ) )
                return false ;
            // A connection still being dragged may have no source yet, which counts as not
            // editable.
            if ( ( ( ConnectionViewModel )value ).SourceConnector == null )
                return false ;

            string key = ( ( ConnectionViewModel )value ).SourceConnector.Name ;
            // The outer dictionary is keyed by the parent node name, the inner one by the
            // connector name.
            string dictionaryKey = ( ( ConnectionViewModel )value ).SourceConnector.ParentNode.Name ;

            var convParameter = parameter as Dictionary< string , Dictionary< string , DockableContent > > ;

            // A parameter that is not the expected dictionary type makes convParameter null and
            // throws here.
            if ( ! convParameter.ContainsKey( dictionaryKey ) )
                return false ;
            if ( ! convParameter[ dictionaryKey ].ContainsKey( key ) )
                return false ;

            DockableContentState contentState = convParameter[ dictionaryKey ][ key ].State ;

            // Only None and Hidden count as closed; every other dock state is treated as open for
            // editing.
            if ( contentState == DockableContentState.None
                || contentState == DockableContentState.Hidden )
                return false ;

            return true ;
        }

        /// <summary>
        /// ConvertBack is a targetType->sourceType-directional convert method.
        /// This isn't used in this application.
        /// </summary>
        /// <param name="value">-</param>
        /// <param name="targetType">-</param>
        /// <param name="parameter">-</param>
        /// <param name="culture">-</param>
        /// <returns>-</returns>
        public object ConvertBack( object value , Type targetType , object parameter , CultureInfo culture )
        {
            // Returning null leaves any two-way binding source unchanged in effect; callers should
            // bind one way.
            return null ;
        }
    }
}
