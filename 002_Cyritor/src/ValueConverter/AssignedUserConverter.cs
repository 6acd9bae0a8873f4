/*
 * Turns a list of collaborator DTOs into WPF binding output: a Visibility when the target type
 * asks for one, a localized assigned-to label naming the first collaborator when any string
 * parameter is given, or a count of further collaborators otherwise; converting back always
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Cyritor.Shared;
using Cyritor.ViewModels;

namespace Cyritor.ValueConverter
{
    public class AssignedUserConverter: IValueConverter
    {
        public static string FIRSTUSER = "FirstUser";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Needed for Cell template since here is only one binding and return type must be Visibility
            if(targetType == typeof(Visibility))
            {
                // A null value, a non-list value or an empty list all give Collapsed.
                var collaborators = value as List<CollaboratorDto>;
                if(collaborators != null)
                {
                    if(collaborators.Any())
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
            var assignedCollaborators = value as List<CollaboratorDto>;
            if (assignedCollaborators != null && assignedCollaborators.Any())
            {
                if (parameter is string)
                {
                    var first = assignedCollaborators.First();
                    // Only the parameter's type matters, not its value; a non-string resource
                    // becomes null through "as" and concatenates as empty.
                    return CyritorViewModel.LanguageResource["AssignedTo"] as string + ": " + first.DisplayName;
                }
                // With one collaborator and no string parameter the result is null; three
                // collaborators give "+2 more".
                if (assignedCollaborators.Count > 1)
                {
                    return "+" + (assignedCollaborators.Count - 1) + " more";
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
