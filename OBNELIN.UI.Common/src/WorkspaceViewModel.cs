/*
 * Holds the workspace geometry and the plate and field rectangle lists for binding. Scalar setters
 * go through SetProperty, which raises PropertyChanged only when the new value differs from the
 * stored one. The constructor hooks both collections, so changes to their contents also raise
 * PropertyChanged for the list property.
 */
using GlmSharp;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace OBNELIN.UI.Common
{
    public class WorkspaceViewModel : BindableBase
    {
        private dvec2 _workspaceSize = new dvec2();
        private dvec2 _workspaceOffset = new dvec2();
        private double _workspaceCornerRadius;
        private readonly ObservableCollection<PlateDefinition> _plateDefinitions = new ObservableCollection<PlateDefinition>();
        /// <summary>
        /// This field is public and also returned by FieldDefinitions. Both give the same instance,
        /// so the constructor's handler sees changes made through either.
        /// </summary>
        public readonly ObservableCollection<FieldDefinition> _fieldDefinitions = new ObservableCollection<FieldDefinition>();

        public dvec2 WorkspaceSize
        {
            get => _workspaceSize;
            // Assigning a vector equal to the current one raises no notification.
            set => SetProperty(ref _workspaceSize, value);
        }

        public dvec2 WorkspaceOffset
        {
            get => _workspaceOffset;
            set => SetProperty(ref _workspaceOffset, value);
        }

        public double WorkspaceCornerRadius
        {
            get => _workspaceCornerRadius;
            set => SetProperty(ref _workspaceCornerRadius, value);
        }

        public ObservableCollection<PlateDefinition> PlateDefinitions
        {
            get => _plateDefinitions;
        }

        public ObservableCollection<FieldDefinition> FieldDefinitions
        {
            get => _fieldDefinitions;
        }

        public WorkspaceViewModel()
        {
            // Any add, remove, move, replace or reset in either list raises PropertyChanged for that
            // list, so bindings to it refresh even when no scalar property changed.
            FieldDefinitions.CollectionChanged += (sender, e) => RaisePropertyChanged(nameof(FieldDefinitions));
            PlateDefinitions.CollectionChanged += (sender, e) => RaisePropertyChanged(nameof(PlateDefinitions));
        }

        /// <summary>
        /// The definition classes don't notify on change. Setting a property on an item already in
        /// a list raises neither CollectionChanged nor PropertyChanged. Only adding, removing or
        /// replacing an item does.
        /// </summary>
        public class PlateDefinition
        {
            public string Name { get; set; }
            public dvec2 Offset { get; set; }
            public dvec2 Size { get; set; }
        }
        public class FieldDefinition
        {
            public string Name { get; set; }
            public dvec2 Offset { get; set; }
            public dvec2 Size { get; set; }
            public double CornerRadius { get; set; }
        }
    }
}
