/*
 * Holds the outcome of matching detected features to expected positions. It is split into matched
 * features, unmatched features, expected positions left without a feature, and clashing
 * candidates.
 */
using System;
using System.Collections.Generic;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
	public class FeatureMapResult
	{
		public FeatureMapResult()
		{
        }

        public override string ToString()
        {
			return $"{AssignedFeatures.Count} assigned feature(s), {UnassignedFeatures.Count} unassigned feature(s), {DuplicateFeatures.Count} duplicate position(s), {UnassignedPositions.Count} unassigned position(s)";
		}

		public List<FeatureResult> AssignedFeatures { get; private set; } = new List<FeatureResult>();
		public List<FeatureResult> UnassignedFeatures { get; private set; } = new List<FeatureResult>();
		public List<dvec2> UnassignedPositions { get; private set; } = new List<dvec2>();
		/// <summary>
		/// Entries with the same integer competed for one expected position; the vector is that
		/// candidate's actual workspace position.
		/// </summary>
		public List<ValueTuple<int, dvec2>> DuplicateFeatures = new List<ValueTuple<int, dvec2>>();
	}
}
