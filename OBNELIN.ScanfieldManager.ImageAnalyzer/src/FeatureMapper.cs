/*
 * Relates measured feature positions to a regular grid or to a list of expected positions.
 * FindDuplicates groups points by rounded cell, and MapToColumnRow rounds an offset from the first
 * grid feature to a column and row. Both MapAndAssignExpectedWorkspacePositions overloads write
 * ExpectedWorkspacePosition onto the caller's FeatureResult objects and wrap them in a
 * FeatureMapResult. The list overload tolerates misses and ambiguity, while the grid overload
 * throws on any out-of-range or crowded cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
	public static class FeatureMapper
	{
		public static List<List<int>> FindDuplicates(IEnumerable<dvec2> positions, double radius)
		{
			// Radius is clamped to at least 1, so smaller radii, including zero, all bucket into
			// unit cells.
			double invRadius = 1.0 / Math.Max(1.0, radius);

			// Each point keeps its input index and gets a cell from rounding position/radius; with
			// radius 10, (14,3) and (6,-4) both land in cell (1,0). Sorting by y then x makes
			// equal cells adjacent.
			var sorted = from n in positions.Select((n, i) => new { Index = i, CellPosition = new ivec2((int)Math.Round(n.x * invRadius), (int)Math.Round(n.y * invRadius)) })
						 orderby n.CellPosition.y, n.CellPosition.x
						 select n;

			var array = sorted.ToArray();
			List<List<int>> duplicates = new List<List<int>>();
			// Each run of equal cells becomes one list of input indices, and lone points are not
			// returned. Grouping is by cell equality only, not by distance.
			for (int ii = 0; ii < array.Length - 1; ii++)
			{
				ivec2 cellPos = array[ii].CellPosition;
				List<int> groups = null;
				for (int jj = ii + 1; jj < array.Length; jj++)
				{
					if (array[jj].CellPosition != cellPos) break;

					if (groups == null)
					{
						groups = new List<int> { array[ii].Index };
						duplicates.Add(groups);
					}
					groups.Add(array[jj].Index);
					// Moves the outer index past each member just added, so a run is reported once
					// and not again from its second element.
					ii = ii + 1;
				}
			}
			return duplicates;
		}

		public static ValueTuple<int, int> MapToColumnRow(dvec2 position, dvec2 feature0, dvec2 pitch)
		{
			// With feature0 (0,0), pitch (5000,5000) and position (10200,-4800), this gives column
			// 2, row -1; no range check is made.
			int column = (int)(Math.Round((position.x - feature0.x) / pitch.x));
			int row = (int)(Math.Round((position.y - feature0.y) / pitch.y));
			return new ValueTuple<int, int>(column, row);
		}

		public static FeatureMapResult MapAndAssignExpectedWorkspacePositions(IEnumerable<FeatureResult> features, IEnumerable<dvec2> expectedPositions, dvec2 maxDelta)
		{
			var result = new FeatureMapResult();
			
			// Every feature index starts here and is removed only when a feature is the single
			// match for some expected position.
			var unassignedFeatureIndexList = Enumerable.Range(0, features.Count()).ToList();
			int duplicateCount = 0;
			foreach (var expectedPosition in expectedPositions)
			{
				// Inclusive rectangular tolerance around the current expected position, checked
				// per axis.
				bool inRange(dvec2 position) 
				{ 
					var delta = expectedPosition - position;
					return Math.Abs(delta.x) <= maxDelta.x && Math.Abs(delta.y) <= maxDelta.y;
				}
				// The query is deferred, so Count, First and the foreach below each run it again
				// over features.
				var searched = from n in features.Select((n, i) => new { Index = i, Feature = n })
							   where inRange(n.Feature.ActualWorkspacePosition)
							   select n;

				int resultCount = searched.Count();
				if (resultCount == 0)
				{
					result.UnassignedPositions.Add(expectedPosition);
				}
				else if (resultCount == 1)
				{
					var found = searched.First();
					var feature = found.Feature;
					feature.ExpectedWorkspacePosition = expectedPosition;
					result.AssignedFeatures.Add(feature);
					unassignedFeatureIndexList.Remove(found.Index);
				}
				else if (resultCount > 1)
				{
					// An ambiguous position stays unassigned, and all its candidates share one
					// group number. Those features remain in the unassigned list unless matched
					// elsewhere.
					result.UnassignedPositions.Add(expectedPosition);
					foreach (var each in searched)
					{
						result.DuplicateFeatures.Add(new ValueTuple<int, dvec2>(duplicateCount, each.Feature.ActualWorkspacePosition));
					}
					duplicateCount += 1;
				}
			}
			result.UnassignedFeatures.AddRange(unassignedFeatureIndexList.Select(n => features.ElementAt(n)));
			return result;
		}

		public static FeatureMapResult MapAndAssignExpectedWorkspacePositions(IEnumerable<FeatureResult> features, GridDefinition grid)
		{
			// Occupancy count per cell, indexed [column, row].
			int[,] x = new int[grid.Columns, grid.Rows];
			foreach (var feature in features) 
			{
				// A feature more than half a pitch outside the grid aborts the whole mapping.
				int column = (int)(Math.Round((feature.ActualWorkspacePosition.x - grid.Feature0.x) / (grid.Pitch.x)));
				if (column < 0 || column >= grid.Columns)
				{
					String message = "Error assigning ID for feature @ pixel position=" + feature.ActualImagePosition +
						" (workspace position=" + feature.ActualWorkspacePosition + "): " +
						"the calculated column " + column +
						" lies outside the permissible range of 0 and " + (grid.Columns - 1);
					throw new System.ArithmeticException(message);
				}
				int row = (int)(Math.Round((feature.ActualWorkspacePosition.y - grid.Feature0.y) / (grid.Pitch.y)));
				if (row < 0 || row >= grid.Rows)
				{
					String message = "Error assigning ID for feature @ pixel position=" + feature.ActualImagePosition +
						" (workspace position=" + feature.ActualWorkspacePosition + "): " +
						"the calculated row " + row +
						" lies outside the permissible range of 0 and " + (grid.Rows - 1);
					throw new System.ArithmeticException(message);
				}
				// Snaps the expected position to the grid node. This is written before later
				// features are checked, so an exception can leave earlier features already
				// updated.
				feature.ExpectedWorkspacePosition = new dvec2(grid.Feature0.x + (grid.Pitch.x * column), grid.Feature0.y + (grid.Pitch.y * row));

				x[column, row] += 1;
			}

			int errorCount = 0;
			// At most 10 crowded cells are listed, scanning row by row, before the report is cut
			// off and thrown.
			int limit = 10;
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("The following cells were assigned two or more features:");
			for (int row = 0; row < grid.Rows; row++)
			{
				for (int col = 0; col < grid.Columns; col++)
				{
					int cnt;
					if ((cnt = x[col, row]) <= 1)
					{ continue; }	// normal

					sb.AppendLine("Column " + col + ", row " + row + ": " + cnt + " features");

					if ((errorCount += 1) >= limit)
					{
						sb.AppendLine("Too many assignment errors.");
						break;
					}
				}
				if (errorCount >= limit)
				{
					break;
				}
			}
			if (errorCount > 0)
			{
				throw new System.ArithmeticException(sb.ToString());
			}

			// Only AssignedFeatures is filled, with every input feature; the other lists stay
			// empty.
			var result = new FeatureMapResult();
			result.AssignedFeatures.AddRange(features);
			return result;
		}
	}
}
