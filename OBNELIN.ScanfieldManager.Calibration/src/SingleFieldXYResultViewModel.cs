/*
 * Turns a selected calibration result into what the result view shows: an info table, error
 * statistics, a magnitude grid, a surface plot and vector plots. It overrides steps of
 * ErrorResultBase, and PreProcessData sets the layer list and selected layer that the later steps
 * read. Each Compute step fills private data fields and clears the matching plot view model.
 * UpdatePlot then rebuilds a plot from that data only when its tab is shown and its model is null.
 * Error vectors run from the displaced point to the nominal point and are scaled by 0.001 to fit
 * the mm axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using GlmSharp;
using OBNELIN.SPICE3.Utils;
using OBNELIN.UI.Common;
using OBNELIN.Shared;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public class SingleFieldXYResultViewModel : ErrorResultBase
	{
		/// <summary>
		/// Lists layer indices from highest to lowest, so a table with 3 layers in dimension 2
		/// gives [2, 1, 0]. It starts on the marked layer rounded to a whole number, where a
		/// midpoint goes to even (2.5 gives 2), and writes the field directly rather than going
		/// through LayerSelected.
		/// </summary>
		protected override void PreProcessData()
		{
			base.PreProcessData();
			this.LayerNumbers = (from layer in Enumerable.Range(0, base.SelectedResultItem.ErrorTable.Table.GetLength(2))
								 select layer).Reverse<int>().ToList<int>();
			this._layerSelected = (int)Math.Round(base.SelectedResultItem.MarkedLayer);
		}

		protected override void ComputeOverview()
		{
			// The detection percentage keeps one decimal: 37 of 40 gives 37*1000/40 = 925, and 925
			// times 0.1 = 92.5.
			double num = base.SelectedResultItem.ActualMeasurementCount * 1000 / base.SelectedResultItem.ExpectedMeasurementCount * 0.1;
			base.InfoRows = new System.Collections.ObjectModel.ObservableCollection<ErrorResultBase.InfoItemRow>
			{
				new ErrorResultBase.InfoItemRow
				{
					Identifier = "Calibration type",
					Value = base.SelectedResultItem.CalibrationType
				},
				new ErrorResultBase.InfoItemRow
				{
					Identifier = "Scan controller",
					Value = base.SelectedResultItem.ScanController
				},
				new ErrorResultBase.InfoItemRow
				{
					Identifier = "Marked on",
					Value = base.SelectedResultItem.MarkedOn
				}
			};
			// The marked layer row appears only when there is more than one layer. A whole marked
			// layer prints as an integer (3 gives "3 (Layers from 0 to 4)" with five layers), and
			// any other value prints with one decimal (2.5 gives "2.5 ...").
			if (this._layerNumbers.Count > 1)
			{
				if (Math.Abs(Math.Round(base.SelectedResultItem.MarkedLayer) - base.SelectedResultItem.MarkedLayer) < 1E-16)
				{
					base.InfoRows.Add(new ErrorResultBase.InfoItemRow
					{
						Identifier = "Marked layer",
						Value = string.Format("{0} (Layers from {1} to {2})", (int)Math.Round(base.SelectedResultItem.MarkedLayer), this._layerNumbers.Min(), this._layerNumbers.Max())
					});
				}
				else
				{
					base.InfoRows.Add(new ErrorResultBase.InfoItemRow
					{
						Identifier = "Marked layer",
						Value = string.Format("{0:F1} (Layers from {1} to {2})", base.SelectedResultItem.MarkedLayer, this._layerNumbers.Min(), this._layerNumbers.Max())
					});
				}
			}
			base.InfoRows.Add(new ErrorResultBase.InfoItemRow
			{
				Identifier = "Detected features",
				Value = string.Format("{0} of {1}, {2:0.0}%", base.SelectedResultItem.ActualMeasurementCount, base.SelectedResultItem.ExpectedMeasurementCount, num)
			});
			base.InfoRows.Add(new ErrorResultBase.InfoItemRow
			{
				Identifier = "Calibration result",
				Value = base.SelectedResultItem.CalibrationResult.ToString()
			});
			base.InfoRows.Add(new ErrorResultBase.InfoItemRow
			{
				Identifier = "Status",
				Value = base.SelectedResultItem.JobStatus.ToString()
			});
			// The X and Y statistics use absolute components, so errors of opposite sign do not
			// cancel in the average; the third column uses the vector length.
			Statistics statistics = new Statistics();
			Statistics statistics2 = new Statistics();
			Statistics statistics3 = new Statistics();
			foreach (PositionValue2D positionValue2D in base.SelectedResultItem.PositionValues2D)
			{
				statistics.Add(Math.Abs(positionValue2D.Value.x));
				statistics2.Add(Math.Abs(positionValue2D.Value.y));
				statistics3.Add(positionValue2D.Value.Norm);
			}
			// Only the average and maximum rows carry a pass criterion; the deviation row passes
			// null in its place.
			base.ErrorResultRows = new System.Collections.ObjectModel.ObservableCollection<ErrorResultBase.ErrorItemRow>
			{
				new ErrorResultBase.ErrorItemRow("", "Average [μm]", new double?(statistics.Average), new double?(statistics2.Average), new double?(statistics3.Average), new double?(base.SelectedResultItem.PassCriteria.AverageErrorSingleFieldXY), 1),
				new ErrorResultBase.ErrorItemRow("", "Deviation [μm]", new double?(statistics.Deviation), new double?(statistics2.Deviation), new double?(statistics3.Deviation), null, 1),
				new ErrorResultBase.ErrorItemRow("", "Maximum [μm]", new double?(statistics.Maximum), new double?(statistics2.Maximum), new double?(statistics3.Maximum), new double?(base.SelectedResultItem.PassCriteria.MaximumErrorSingleFieldXY), 1)
			};
		}

		protected override void ComputeMagnitudes()
		{
			// Cell counts are derived from the expected positions and then checked for columns or
			// rows where nothing was detected.
			ValueTuple<int[,], int[,]> valueTuple = this.ComputeMagnitudeErrorCounts(base.SelectedResultItem.ExpectedPositionCounts);
			int[,] item = valueTuple.Item1;
			int[,] item2 = valueTuple.Item2;
			ValueTuple<int, int> valueTuple2 = this.ComputeMagnitudeMissedColumnsAndRows(item, item2);
			int item3 = valueTuple2.Item1;
			int item4 = valueTuple2.Item2;
			// The flag is set before the warning is shown, so later calls stay silent while it
			// remains set.
			if (!this._missedColumnsRowsWarningAlreadyShown && (item3 > 0 || item4 > 0))
			{
				this._missedColumnsRowsWarningAlreadyShown = true;
				base.ShowWarning("An entire column/row of expected measurements has not been detected at analysis time.\nThis might be due to an incorrect plate positioning on the workspace during the marking,\nor on the scanner glass during the analysis.");
			}
			ResultGrid resultGrid = new ResultGrid();
			ValueTuple<double[,], bool[,]> valueTuple3 = this.ComputeMagnitudeErrorGridDataFromErrorTable();
			double[,] item5 = valueTuple3.Item1;
			bool[,] item6 = valueTuple3.Item2;
			// Masks and legends are applied before the values, and the grid is assigned to
			// ErrorsGrid only at the end, so ErrorsGrid never holds a partly built grid.
			this.ComputeMagnitudeMaskedCellsAndLegends(resultGrid, item6, item, item2);
			this.SetMagnitudeErrorsGridData(resultGrid, item5);
			base.ErrorsGrid = resultGrid;
		}

		protected override void ComputeSurfacePlot()
		{
			ErrorTable errorTable = base.SelectedResultItem.ErrorTable;
			// Indexed as [workspace column, workspace row]; cells with no valid entry at the
			// selected layer stay null and leave gaps in the surface.
			this._surfacePlotData = new double?[errorTable.WorkspaceColumns, errorTable.WorkspaceRows];
			foreach ((int num, int num2, double[] item) in errorTable.GetValidTableEntriesAtLayer(this.LayerSelected))
			{
				// Table grid positions differ from workspace grid positions, so each entry is
				// mapped before the length of its error vector is stored.
				ValueTuple<int, int> valueTuple = errorTable.ConvertTableGridpositionToWorkspaceGridposition(num, num2);
				int item2 = valueTuple.Item1;
				int item3 = valueTuple.Item2;
				this._surfacePlotData[item2, item3] = new double?(new dvec2(item).Norm);
			}
			// Setting this to null makes UpdatePlot build the surface plot again from the new data
			// once tab 2 is shown.
			base.SurfacePlotViewModel = null;
		}

		protected override void ComputeVectorPlot()
		{
			base.UpdateVectorPlotParameters();
			// Applied to every coordinate so the vectors fit the mm axes of the plot.
			double num = 0.001;
			ErrorTable errorTable = base.SelectedResultItem.ErrorTable;
			// The inverse of the workspace-to-scanner transform turns scanner-frame values into
			// the workspace frame.
			Transform2D transform2D = errorTable.Workspace2Scanner.Inverse();
			this._vectorPlotData = new List<VectorPlotViewModel.Vector>();
			foreach ((int num2, int num3, double[] item) in errorTable.GetValidTableEntriesAtLayer(this.LayerSelected))
			{
				dvec2 dvec;
				dvec2 dvec2;
				switch (this._selectedCoordinatesPlotMode)
				{
				case CoordinatesPlotMode.WorkspaceCoordinates:
					dvec = errorTable.ToWorkspacePosition(num2, num3);
					// An error is a displacement, so only the linear part of the transform
					// applies; adding the translation would shift every arrow by the workspace
					// offset.
					dvec2 = transform2D.TransformWithoutTranslation(new dvec2(item));
					break;
				case CoordinatesPlotMode.ScannerCoordinates:
					dvec = errorTable.ToScannerPosition(num2, num3);
					// Scanner mode draws the stored error unchanged at its scanner position.
					dvec2 = new dvec2(item);
					break;
				default:
					throw new InvalidOperationException(string.Format("Coordinates plot mode {0} not supported.", this._selectedCoordinatesPlotMode));
				}
				// Each arrow runs from the measured point (nominal plus error) to the nominal
				// point: position (10000, 5000) with error (20, -10) gives a start of (10.02,
				// 4.99) and an end of (10, 5).
				this._vectorPlotData.Add(new VectorPlotViewModel.Vector
				{
					StartX = num * (dvec.x + dvec2.x),
					StartY = num * (dvec.y + dvec2.y),
					EndX = num * dvec.x,
					EndY = num * dvec.y
				});
			}
			base.VectorPlotViewModel = null;
		}

		protected override void ComputeExtra()
		{
			ErrorResultBase.UpdateVectorPlotParameters(this._scaledErrorVectorPlotViewModel, ref this._scaledErrorVectorScaling, ref this._scaledErrorVectorPlotViewrect);
			ErrorResultBase.UpdateVectorPlotParameters(this._residualErrorVectorPlotViewModel, ref this._residualErrorVectorScaling, ref this._residualErrorVectorPlotViewrect);
			double num = 0.001;
			this._scaledErrorVectorPlotData = new List<VectorPlotViewModel.Vector>();
			this._residualErrorVectorPlotData = new List<VectorPlotViewModel.Vector>();
			ErrorTable errorTable = base.SelectedResultItem.ErrorTable;
			Transform2D transform2D = errorTable.Workspace2Scanner.Inverse();
			// Column i runs over table dimension 4 and row j over dimension 3 at the selected
			// layer; index 0 or 1 in the first dimension picks the X or Y component.
			for (int i = 0; i < errorTable.Table.GetLength(4); i++)
			{
				for (int j = 0; j < errorTable.Table.GetLength(3); j++)
				{
					// Cells outside the measured area, and the scale part of a single-layer table, hold no value.
					if (!errorTable.Table[0, 0, this._layerSelected, j, i].HasValue || !errorTable.ScaleErrorsTable[0, 0, this._layerSelected, j, i].HasValue) continue;
					// The nominal point is built in scanner coordinates from the bottom-left
					// corner and the pitch, so column 2, row 1 is ScannerLeftBottom + (2, 1) *
					// pitch. It is a position, so it gets the full transform including
					// translation.
					dvec2 dvec = transform2D.Transform(errorTable.ScannerLeftBottom + new dvec2((double)i, (double)j) * errorTable.ScannerPitch);
					dvec2 dvec2 = new dvec2((double)errorTable.ScaleErrorsTable[0, 0, this._layerSelected, j, i].Value, (double)errorTable.ScaleErrorsTable[1, 0, this._layerSelected, j, i].Value);
					// The residual is what remains of the total error after the scale part is
					// removed: a total of (15, -4) with a scale part of (10, -6) leaves (5, 2).
					dvec2 dvec3 = new dvec2((double)errorTable.Table[0, 0, this._layerSelected, j, i].Value - (double)errorTable.ScaleErrorsTable[0, 0, this._layerSelected, j, i].Value, (double)errorTable.Table[1, 0, this._layerSelected, j, i].Value - (double)errorTable.ScaleErrorsTable[1, 0, this._layerSelected, j, i].Value);
					// Both error parts are displacements, so they get only the linear part of the
					// transform, as in the workspace mode of the vector plot.
					dvec2 dvec4 = transform2D.TransformWithoutTranslation(dvec2);
					dvec2 dvec5 = transform2D.TransformWithoutTranslation(dvec3);
					this._scaledErrorVectorPlotData.Add(new VectorPlotViewModel.Vector
					{
						StartX = num * (dvec.x + dvec4.x),
						StartY = num * (dvec.y + dvec4.y),
						EndX = num * dvec.x,
						EndY = num * dvec.y
					});
					this._residualErrorVectorPlotData.Add(new VectorPlotViewModel.Vector
					{
						StartX = num * (dvec.x + dvec5.x),
						StartY = num * (dvec.y + dvec5.y),
						EndX = num * dvec.x,
						EndY = num * dvec.y
					});
				}
			}
			// Cleared so that UpdatePlot rebuilds both plots from the new data when their tab is shown.
			this.ScaledErrorVectorPlotViewModel = this.ResidualErrorVectorPlotViewModel = null;
		}

		/// <summary>
		/// Builds at most one tab's plots per call, only for the tab currently shown and only if a
		/// Compute step has cleared its model.
		/// </summary>
		protected override void UpdatePlot()
		{
			// The extra tab follows the base tabs, so its index equals the number of Tabs values;
			// if Tabs has four members, that index is 4.
			int num = typeof(ErrorResultBase.Tabs).GetEnumValues().Length;
			if (base.TabIndex == 2 && base.SurfacePlotViewModel == null)
			{
				base.SurfacePlotViewModel = base.ProduceSurfacePlotViewModel(this._surfacePlotData, "X [µm]", "Y [µm]", "Error [µm]", 1.0);
				return;
			}
			if (base.TabIndex == 3 && base.VectorPlotViewModel == null)
			{
				base.VectorPlotViewModel = base.ProduceVectorPlotViewModel(this._vectorPlotData, "X [mm]", "Y [mm]", base.IsExpertViewEnabled);
				return;
			}
			if (base.TabIndex == num && this.ResidualErrorVectorPlotViewModel == null)
			{
				// Both plots of the extra tab are built together, with the residual model alone
				// deciding whether they are built.
				this.ResidualErrorVectorPlotViewModel = base.ProduceVectorPlotViewModel(this._residualErrorVectorPlotData, "X [mm]", "Y [mm]", base.IsExpertViewEnabled);
				this.ScaledErrorVectorPlotViewModel = base.ProduceVectorPlotViewModel(this._scaledErrorVectorPlotData, "X [mm]", "Y [mm]", base.IsExpertViewEnabled);
			}
		}

		public CoordinatesPlotMode SelectedCoordinatesPlotMode
		{
			get
			{
				return this._selectedCoordinatesPlotMode;
			}
			set
			{
				// Unchanged values are skipped, so the view refresh runs only on a real change.
				if (this._selectedCoordinatesPlotMode != value)
				{
					base.SetProperty<CoordinatesPlotMode>(ref this._selectedCoordinatesPlotMode, value, "SelectedCoordinatesPlotMode");
					base.UpdateView();
				}
			}
		}

		public UI.Common.VectorPlotViewModel ScaledErrorVectorPlotViewModel
		{
			get
			{
				return this._scaledErrorVectorPlotViewModel;
			}
			set
			{
				base.SetProperty<UI.Common.VectorPlotViewModel>(ref this._scaledErrorVectorPlotViewModel, value, "ScaledErrorVectorPlotViewModel");
			}
		}

		public UI.Common.VectorPlotViewModel ResidualErrorVectorPlotViewModel
		{
			get
			{
				return this._residualErrorVectorPlotViewModel;
			}
			set
			{
				base.SetProperty<UI.Common.VectorPlotViewModel>(ref this._residualErrorVectorPlotViewModel, value, "ResidualErrorVectorPlotViewModel");
			}
		}

		/// <summary>
		/// Surface values for each workspace cell, filled by ComputeSurfacePlot and read by
		/// UpdatePlot.
		/// </summary>
		private double?[,] _surfacePlotData;

		private List<VectorPlotViewModel.Vector> _vectorPlotData;

		/// <summary>
		/// ComputeExtra passes the scaling and view rectangle of each extra vector plot by ref to
		/// UpdateVectorPlotParameters; both rectangles start as Rect.Empty.
		/// </summary>
		private double _scaledErrorVectorScaling = default(double);

		private List<VectorPlotViewModel.Vector> _scaledErrorVectorPlotData;

		private UI.Common.VectorPlotViewModel _scaledErrorVectorPlotViewModel;

		private double _residualErrorVectorScaling = default(double);

		private List<VectorPlotViewModel.Vector> _residualErrorVectorPlotData;

		private UI.Common.VectorPlotViewModel _residualErrorVectorPlotViewModel;

		private Rect _scaledErrorVectorPlotViewrect = Rect.Empty;

		private Rect _residualErrorVectorPlotViewrect = Rect.Empty;

		/// <summary>
		/// Workspace coordinates are the default; ComputeVectorPlot throws for any mode other than
		/// the two it handles.
		/// </summary>
		private CoordinatesPlotMode _selectedCoordinatesPlotMode = CoordinatesPlotMode.WorkspaceCoordinates;
	}
}
