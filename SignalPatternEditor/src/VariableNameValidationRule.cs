using System;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Text.RegularExpressions;
using SignalLogic;

namespace SignalPatternEditor
{
    /// <summary>
    /// Data validate.
    /// </summary>
    internal class VariableNameValidationRule : ValidationRule
    {
        // Collection of all string variable.
        private ObservableCollection<Variable<string>> stringVariables =
            new ObservableCollection<Variable<string>>();

        // Collection of all numeric variable.
        private ObservableCollection<Variable<int>> intVariables =
            new ObservableCollection<Variable<int>>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringVars">All string variables</param>
        /// <param name="intVars">All numeric variables</param>
        public VariableNameValidationRule(
            ref ObservableCollection< Variable<string> > stringVars , 
            ref ObservableCollection< Variable<int> > intVars )
        {
            // Keeps references to the caller's collections, so variables added or removed later
            // are seen by each validation.
            this.stringVariables = stringVars ;
            this.intVariables = intVars ;
        }

        /// <summary>
        /// Validate the data
        /// </summary>
        /// <param name="value">Value of variable(index 0 of bindingGroup) 
        /// that is bound to DataGrid</param>
        /// <param name="cultureInfo">CultireInfo at that time</param>
        /// <returns></returns>
        public override ValidationResult Validate( object value , CultureInfo cultureInfo )
        {
            //	Variables on DataGrid is binded from index 0 of BindingGroup.
            Variable variable = ( Variable )( value as BindingGroup ).Items[ 0 ];

            //	There are three rules below to set variable's name.
            //	1. String is null, or empty.
            //	2. String includes a number, underscore, symbol.
            //	3. There is a same name variable name either string variab;e or numeric variable.
            if ( variable.Name == null || ! Regex.IsMatch( variable.Name , @"^[a-zA-Z]+$" ) )
            {
                // A null name is refused first; the pattern rejects empty names, digits,
                // underscores, spaces and non-ASCII letters.
                return new ValidationResult( false ,
                    "The name of variable can contain only 'a'-'z' or 'A'-'Z'. It can't be empty." );
            }

            // Reference inequality skips the variable being edited, so it never clashes with
            // itself. Matching is case-sensitive, so "Abc" and "abc" may both exist.
            foreach ( Variable<string> v in this.stringVariables )
            {
                if ( v.Name.Equals( variable.Name ) && v != variable )
                {
                    return new ValidationResult( false ,
                        "Identical name already existed among string variables." );
                }
            }

            // Names must also be unique across kinds: a numeric variable may not share a name with
            // a string variable.
            foreach ( Variable<int> v in this.intVariables )
            {
                if ( v.Name.Equals( variable.Name ) && v != variable)
                {
                    return new ValidationResult( false ,
                        "Identical name already existed among numeric variables." );
                }
            }

            // Empty collections leave only the character rule to decide.
            return ValidationResult.ValidResult;
        }
    }
}
