using ADToBelterenSync.Domain.Entities;
using System.Collections.Generic;
using System.Windows;

namespace AppConfigGUI;

public partial class EditDepartmentDialog : Window
{
    public EditDepartmentDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// group.Value is a GroupMapping string, "group;department" as built in the main window. The
    /// label shows "AD group → Belteren group", and the box is prefilled with the department.
    /// </summary>
    public void SetSelectedGroup(KeyValuePair<string, string> group)
    {
        var groupMapping = new GroupMapping(group.Value);
        LblSelectedGroup.Content = $"{group.Key} → {groupMapping.Group}";
        TxtSelectedGroupDepartment.Text = groupMapping.Department;
    }

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window, and ShowDialog returns this value.
        DialogResult = true;
    }

    private void ButtonCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
