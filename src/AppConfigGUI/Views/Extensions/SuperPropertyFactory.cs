/*
 * Extension methods that bind WPF input controls to SuperProperty objects, so settings code can
 * read and write a control through Get and Set delegates without knowing the control's type. Each
 * delegate reads or writes the control when it is invoked, not when it is created.
 */
using ADToBelterenSync.API.Configurations;
using System.Windows.Controls;

namespace AppConfigGUI.Views
{
    public static class SuperPropertyFactory
    {
        /// <summary>
        /// Get puts the prefix in front of the text, and Set drops the first prefix.Length
        /// characters. With prefix "CN=", the value "CN=Users" shows as "Users", while null, "CN="
        /// or any value no longer than the prefix clears the box.
        /// </summary>
        public static SuperProperty<string> CreateSuperProperty(this TextBox control, string prefix = "")
        {
            return new SuperProperty<string>
            {
                Get = () =>
                {
                    return prefix + control.Text;
                },
                Set = value =>
                {
                    // The text box shows the value without the prefix
                    control.Text = (value != null && value.Length > prefix.Length)
                        ? value.Substring(prefix.Length)
                        : "";
                }
            };
        }

        public static SuperProperty<string> CreateSuperProperty(this PasswordBox control)
        {
            return new SuperProperty<string>
            {
                Get = () => control.Password,
                Set = value =>
                {
                    control.Password = value;
                }
            };
        }

        public static SuperProperty<string> CreateSuperProperty(this ComboBox control)
        {
            return new SuperProperty<string>
            {
                Get = () => control.Text,
                Set = value =>
                {
                    control.SelectedValue = value;
                }
            };
        }

        public static SuperProperty<bool> CreateSuperProperty(this CheckBox control)
        {
            // A null IsChecked, the indeterminate state, reads as false.
            return new SuperProperty<bool>
            {
                Get = () => control.IsChecked.GetValueOrDefault(),
                Set = value =>
                {
                    control.IsChecked = value;
                }
            };
        }

        /// <summary>
        /// Treats two radio buttons as one string setting. With trueString "Yes" and falseString
        /// "No", Set("No") checks the other button, and any other value, including "Yes", checks
        /// this one. Get looks only at this button.
        /// </summary>
        public static SuperProperty<string> CreateSuperProperty(this RadioButton control, RadioButton otherRadioButton, string trueString, string falseString)
        {
            return new SuperProperty<string>
            {
                Get = () => control.IsChecked.GetValueOrDefault() ? trueString : falseString,
                Set = value =>
                {
                    control.IsChecked = value != falseString;
                    otherRadioButton.IsChecked = value == falseString;
                }
            };
        }
    }
}
