/*
 * Marks a multi-scanner alignment pattern on calibration plates and turns the analysis of those
 * plates into one result row per scanner. UpdateDesignInformation and PreparePattern each build a
 * MultiFieldXYDesigner from the workspace, the shared MultiFieldSettings and the mark settings.
 * The first only reports the common pitch; the second turns each designed plate into a calibration
 * job. Analyze runs a MultiFieldXYAnalyzer, and UpdateResultControl expects that analyzer back,
 * reloads the plates and job from the database and hands the rows to ResultViewModel, which the
 * lazily built result control binds to.
 */
using GlmSharp;
using MahApps.Metro.IconPacks;
using OBNELIN.Marker.Configuration.Definitions;
using OBNELIN.Marker.GUI.Common.StagePositionsViewControls;
using OBNELIN.Marker.Job;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OBNELIN.ScanfieldManager.Calibration
{
  public class MultiFieldXYCalibration : CalibrationBase
  {
    public override string Name => "Multi Field XY";

    public override string ShortDescription => "Calibrates alignment of multiple fields";

    public override string DetailedDescription => "Crosses will be marked at Z level 0 if 3 axis scanner is employed\nCrosses will be marked at magnification level 1x if a scanner with optical zoom is employed";

    public override bool OperatesOnSingleScanController => false;

    public override LicenseFeature RequiredLicense => LicenseFeature.MULTI_FIELD_CALIB;

    public override bool IsStoredInDatabase => true;

    public override bool IsExpertCalibration => false;

    public override Control Icon => new PackIconMaterialLight
    {
      Kind = PackIconMaterialLightKind.GridLarge,
      Width = 30,
      Height = 30,
      VerticalAlignment = System.Windows.VerticalAlignment.Center
    };

    public MultiFieldXYSettings MultiFieldSettings { get; private set; } = new MultiFieldXYSettings();
    /// <summary>
    /// Assigning a value that is not a MultiFieldXYSettings sets MultiFieldSettings to null,
    /// because of the as cast.
    /// </summary>
    public override SettingsBase Settings { get => MultiFieldSettings; set => MultiFieldSettings = value as MultiFieldXYSettings; }

    private UserControl _setupControl;
    public override UserControl SetupControl
    {
      get
      {
        // The setup control is built once and keeps as DataContext the settings instance that was
        // current at that moment.
        if (_setupControl == null)
          _setupControl = new MultiFieldXYSetupControl { DataContext = MultiFieldSettings };
        return _setupControl;
      }
    }

    private DesignInformationViewModel _designInformationViewModel = new DesignInformationViewModel();
    private DesignInformationView _designInformation;
    public override DesignInformationView DesignInformation
    {
      get
      {
        if (_designInformation == null)
          _designInformation = new DesignInformationView { DataContext = _designInformationViewModel };
        return _designInformation;
      }
    }

    private UserControl _resultControl;
    public override UserControl ResultControl
    {
      get
      {
        if (_resultControl == null)
          _resultControl = new MultiFieldXYResultControl { DataContext = ResultViewModel };
        return _resultControl;
      }
    }

    public override IErrorResult ResultViewModel { get; } = new MultiFieldXYResultViewModel();

    public override void UpdateDesignInformation(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
    {
      MultiFieldXYDesigner designer = new MultiFieldXYDesigner(workspaceSetup, MultiFieldSettings, markSettings);

      var items = _designInformationViewModel.ValueEntries;

      // Cleared before computing so a pitch from an earlier call never stays on display.
      items.Clear();

      try
      {
        designer.ComputeDesignInformation();
        // Scaled by 0.001 to get millimetres, so a pitch of 12500 becomes 12.5 and is shown as
        // "12.5".
        var designPitch = designer.CommonGrid.Item1 * 0.001;   // mm
        // Valid only when neither component is negative, NaN or positive infinity; zero passes.
        // Only the x component is displayed.
        bool valid = !dvec2.LesserThan(designPitch, 0.0).Any && !dvec2.IsNaN(designPitch).Any && !dvec2.IsPositiveInfinity(designPitch).Any;

        items.Add(new DesignInformationViewModel.ValueEntry { Label = "Pitch X/Y [mm]", Value = string.Format("{0:F1}", designPitch.x), IsValid = valid });
      }
      catch(Exception)
      {
        // Cleared again so the list holds exactly the one NaN entry, whatever step failed.
        items.Clear();
        items.Add(new DesignInformationViewModel.ValueEntry { Label = "Pitch X/Y [mm]", Value = string.Format("{0}", double.NaN), IsValid = false });
      }
    }

    public override MarkingTicket PreparePattern(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
    {
      MultiFieldXYDesigner designer = new MultiFieldXYDesigner(workspaceSetup, MultiFieldSettings, markSettings);

      designer.Design();

      var marking = new MarkingTicket();

      foreach (var plate in designer.CalibrationPlates)
      {
        // A fresh builder per plate keeps each plate's elements in its own job.
        JobBuilder builder = new JobBuilder(Name, workspaceSetup, markSettings);

        var calibrationJob = MarkingTicket.CreateCalibrationJob(plate, builder);

        var scannerPositions = MultiFieldXYPlateDesigner.GetScannerPositionsMap(plate);

        // Counts only the scanners after the first, so they get sword indices 0, 1, 2 and so on.
        int index2nd = 0;

        for (int i = 0; i < scannerPositions.Count; i++)
        {
          // Set before any Add call, so the elements that follow go to this scan controller.
          builder.ScanControllerName = scannerPositions[i].ScanControllerName;

          // Only the first scanner in the map marks the QR code, the fiducials and the crosses;
          // every other scanner marks swords at its own positions.
          if (i == 0)
          {
            builder.AddQrCode(plate.QrCodePosition, plate.QrCodeSize, calibrationJob.QRTicket.PlateID);
            builder.AddFiducials(plate.FiducialPositions, plate.FiducialDiameter);
            builder.AddCrossesJerkOptimized(scannerPositions[i].Positions, MultiFieldSettings.CrossLength, MultiFieldSettings.CrossWidth);
          }
          else
          {
            builder.AddSwordsJerkOptimized(scannerPositions[i].Positions, MultiFieldSettings.CrossLength, MultiFieldSettings.CrossWidth, index2nd++);
          }
        }

        marking.Jobs.Add(calibrationJob);
      }

      return marking;
    }

    public override Analyzer Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria)
    {
      var analyzer = new MultiFieldXYAnalyzer(analysisTicket.WorkspaceSetup, MultiFieldSettings);

      analyzer.Analyze(analysisTicket, passCriteria);

      return analyzer;
    }

    public override void UpdateResultControl(AnalysisTicket analysisTicket, PassCriteria passCriteria, Analyzer analyzer)
    {
      // One plate is loaded per analysis item. First() below throws if there are none, and the
      // calibration file, job and layer data come from the first plate only.
      var plates = analysisTicket.AnalysisItems
     .Select(n => DatabaseAccess.Instance.LoadPlate(n.Plate.PlateID))
     .ToList();

      string calFileId = plates.First().CalID;

      var job = DatabaseAccess.Instance.LoadJob(calFileId);

      var plateScannerLayerByScanner = MultiFieldXYPlateDesigner.GetNumberOfLayersByScanner(plates.First().DesignParameters);

      var heightMeasuredLayerByScanner = MultiFieldXYPlateDesigner.GetHeightMeasuredLayerByScanner(plates.First().DesignParameters);

      List<ErrorResultItem> results = new List<ErrorResultItem>();

      // Any other analyzer type yields null here, and the loop below then throws.
      MultiFieldXYAnalyzer analyzer2 = analyzer as MultiFieldXYAnalyzer;

      for (int scannerIdx = 0; scannerIdx < analyzer2.ResidualErrorMaps.Count; scannerIdx++)
      {
        // The scanner index addresses ScanControllers, ErrorTables, ResidualErrorMaps and
        // ScannerAlignmentTransforms in parallel.
        ScanControllerSetup scanController = analysisTicket.WorkspaceSetup.ScanControllers[scannerIdx];

        ErrorTable table = analyzer2.ErrorTables[scannerIdx];

        var nRows = table.Table.GetLength(3);
        var nCols = table.Table.GetLength(4);

        // When the design has no per-scanner layer data, a single layer is assumed.
        int plateScannerLayer = plateScannerLayerByScanner != null ? plateScannerLayerByScanner[scannerIdx] : 1;

        dvec3 fieldSize = scanController.FieldSize;

        // Fractional z-layer index. With 3 layers and a measured height of 0 it is (0.5 + 0) * 2 =
        // 1.0. With a height of a quarter of fieldSize.z it is 0.75 * 2 = 1.5, which gives zLayer
        // 1 and fraction 0.5. A single layer gives 0.
        double plateScannerLayer2 = plateScannerLayer > 1 ? (0.5 + heightMeasuredLayerByScanner[scannerIdx] / fieldSize.z) * (plateScannerLayer - 1) : 0.0;

        int zLayer = (int)Math.Floor(plateScannerLayer2);
        double layerFraction = plateScannerLayer2 - zLayer;

        List<LocationValue2D> deviations = new List<LocationValue2D>();

        for (int r = 0; r < nRows; ++r)
        {
          for (int c = 0; c < nCols; ++c)
          {
            // Cells are skipped when the X (index 0) or Y (index 1) value is missing at the first
            // z-layer.
            if (!table.Table[0, 0, 0, r, c].HasValue || !table.Table[1, 0, 0, r, c].HasValue)
              continue;

            dvec2 pos = table.ToWorkspacePosition(c, r);

            double interpX;
            double interpY;

            // At or beyond the last z-layer index there is no layer above to blend with, so the
            // value of zLayer is taken directly.
            if (plateScannerLayer2 >= (table.Table.GetLength(2) - 1))
            {
              interpX = table.Table[0, 0, zLayer, r, c].Value;
              interpY = table.Table[1, 0, zLayer, r, c].Value;
            }
            else
            {
              // Linear blend between the two neighbouring layers; a fraction of 0.5 averages them.
              interpX = (1 - layerFraction) * table.Table[0, 0, zLayer, r, c].Value + layerFraction * table.Table[0, 0, zLayer + 1, r, c].Value;
              interpY = (1 - layerFraction) * table.Table[1, 0, zLayer, r, c].Value + layerFraction * table.Table[1, 0, zLayer + 1, r, c].Value;
            }

            var curr = new LocationValue2D
            {
              Row = r,
              Column = c,
              Value = new dvec2(interpX, interpY)
            };

            deviations.Add(curr);
          }
        }

        // Grid nodes per axis: left-bottom (0,0), right-top (100,50) and pitch (10,10) give (10,5)
        // + 1, which is 11 columns and 6 rows.
        var gridSize = (ivec2)dvec2.Round((table.WorkspaceRightTop - table.WorkspaceLeftBottom) / table.WorkspacePitch) + 1;
        var designGrid = new GridDefinition
        {
          Columns = gridSize.x,
          Rows = gridSize.y,
          Feature0 = table.WorkspaceLeftBottom,
          Pitch = table.WorkspacePitch
        };

        // Expected measurements are the sum of this scanner's designed positions over all plates.
        // Single throws if the scanner index is missing from a plate's map or appears more than
        // once.
        var lcPosCounter = 0;
        var positionCountSum = new Dictionary<dvec2, int>();
        foreach (var plate in plates.Select(n => n.DesignParameters))
        {
          var scannerPositions = MultiFieldXYPlateDesigner.GetScannerPositionsMap(plate);
          var positions = scannerPositions.Single(n => n.ScannerIndex == scannerIdx).Positions;

          lcPosCounter += positions.Count;

          foreach (var position in positions)
          {
            // Counts how many times each exact position is designed across the plates, since the
            // dictionary keys on dvec2 equality.
            if (positionCountSum.ContainsKey(position))
            {
              positionCountSum[position]++;
            }
            else
            {
              positionCountSum[position] = 1;
            }
          }
        }
        // Deferred projection; it is evaluated only when the result item enumerates it.
        var lcPositionCount = positionCountSum.Select(n => new PositionCount { Position = n.Key, Count = n.Value });

        var row = new ErrorResultItem
        {
          ErrorTable = table,

          CalibrationType = Name,
          ScanController = analysisTicket.WorkspaceSetup.ScanControllers[scannerIdx].Name,
          MarkedOn = job.CreationDate.ToString(),

          ExpectedMeasurementCount = lcPosCounter,
          ActualMeasurementCount = analyzer2.ResidualErrorMaps[scannerIdx].Count,

          CalibrationResult = analyzer.CalibrationResult,
          JobStatus = job.Status,

          MarkedLayer = plateScannerLayer2,
          PositionValues2D = analyzer2.ResidualErrorMaps[scannerIdx],

          LocationValues2D = deviations,

          ExpectedPositionCounts = lcPositionCount,
          Grid = designGrid,

          OffsetX = analyzer2.ScannerAlignmentTransforms[scannerIdx].Offset.x,
          OffsetY = analyzer2.ScannerAlignmentTransforms[scannerIdx].Offset.y,
          Rotation = analyzer2.ScannerAlignmentTransforms[scannerIdx].Rotation,
          PassCriteria = passCriteria
        };

        results.Add(row);
      }

      // Replaces whatever the view model held with this call's rows, one per residual error map.
      ResultViewModel.SetData(results);
    }

  }
}
