/*
 * Immutable event data describing a new MeasurementTable: grid rows and columns, layer and
 * magnification counts with their selected values, a measurement mode, a DeltaZ value and a Silent
 * flag. Every property is set in the constructor and has no setter. The arrays are stored as
 * passed, so the caller and the handlers share the same array instances.
 */
using System;

using OBNELIN.Marker.Corrections;

namespace MultiPointEditor.Common
{
    public class NewTableEventArgs : EventArgs
    {
        public int Rows { get; }
        public int Columns { get; }
        public int Layers { get; }
        public int Magnifications { get; }
        public double[] LayersSelected { get; }
        public double[] MagnificationsSelected { get; }
        public bool Silent { get; }
        public MeasurementTable.MeasurementType Mode { get; }
        public double DeltaZ { get; }

        public NewTableEventArgs(int rows, int columns, int layers, int magnifications, double[] layersSelected, double[] magnificationsSelected, bool silent, MeasurementTable.MeasurementType mode, double deltaZ)
        {
            Rows = rows;
            Columns = columns;
            Layers = layers;
            LayersSelected = layersSelected;
            Silent = silent;
            Mode = mode;
            DeltaZ = deltaZ;
            Magnifications = magnifications;
            MagnificationsSelected = magnificationsSelected;
        }
    }
}
