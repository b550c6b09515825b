/*
 * Checks that WorkspaceViewModel raises PropertyChanged, named after the edited list, once for
 * each add or clear on PlateDefinitions and FieldDefinitions.
 */
using System.Collections.Generic;
using OBNELIN.UI.Common;
using Xunit;

namespace ScanfieldSuite.Tests.UICommon
{
    public class WorkspaceViewModelTests
    {
        [Fact]
        public void EditingTheDefinitionListsRaisesPropertyChangedForTheBoundList()
        {
            var viewModel = new WorkspaceViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.PlateDefinitions.Add(new WorkspaceViewModel.PlateDefinition { Name = "Plate 1" });
            viewModel.FieldDefinitions.Add(new WorkspaceViewModel.FieldDefinition { Name = "Field 1" });
            viewModel.PlateDefinitions.Clear();

            // Three edits give three events in their order, and Clear counts as an edit.
            Assert.Equal(new[] { nameof(WorkspaceViewModel.PlateDefinitions), nameof(WorkspaceViewModel.FieldDefinitions), nameof(WorkspaceViewModel.PlateDefinitions) }, changed);
        }
    }
}
