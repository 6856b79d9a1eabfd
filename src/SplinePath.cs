/*
 * Builds a Catmull-Rom spline through this object's children in the parent's local space and maps
 * progress (0 to 1 of sampled length) to a position. RefreshPoints captures child positions, and
 * GenerateSegmentedPoints turns each window of four consecutive points into 10 samples, recording
 * the straight distance between samples. Start runs both once, so later child moves are ignored.
 * The first and last children only shape the curve, which runs from child 1 to the second-to-last
 * child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class SplinePath : TestBehaviour {

	const int segments = 10;

	List<Vector3> points_ = new List<Vector3>();
	List<Transform> childs_ = new List<Transform>();
	List<float> distances_ = new List<float>();
	List<Vector3> segmentedPointLocalPositions_ = new List<Vector3>();
	float totalDistance_;

	public override void Test()
	{
		this.RefreshPoints();
		this.GenerateSegmentedPoints();
		// Needs at least 16 children, because GetChild(15) throws otherwise.
		var p1 = this.ComputeProgressOf(this.transform.GetChild(1));
		var p2 = this.ComputeProgressOf(this.transform.GetChild(2));
		var p3 = this.ComputeProgressOf(this.transform.GetChild(15));
	}

	void Start()
	{
		this.RefreshPoints();
		this.GenerateSegmentedPoints();
	}


	Vector3 GetLocalPositionFrom(Vector3 worldPos)
	{
		// Without a parent, world and local space coincide, so the position is returned as is.
		if (this.transform.parent == null) {
			return worldPos;
		} else {
			return this.transform.parent.InverseTransformPoint(worldPos);
		}
	}

	Vector3 ToWorldPosition(Vector3 localPos)
	{
		if (this.transform.parent == null) {
			return localPos;	
		} else {
			return this.transform.parent.TransformPoint(localPos);
		}
	}

	void RefreshPoints()
	{
		this.points_.Clear();
		this.childs_.Clear();
		int nChilds = this.transform.childCount;
		for (int i=0;i<nChilds;++i) {
			var t = this.transform.GetChild(i);
			var pos = this.GetLocalPositionFrom(t.position);
			this.points_.Add(pos);
			this.childs_.Add(t);
		}
	}

	void GenerateSegmentedPoints()
	{
		this.distances_.Clear();
		this.segmentedPointLocalPositions_.Clear();
		this.totalDistance_ = 0;

		// Each window needs four points. With fewer than four, the lists stay empty and
		// ComputeLocalPosition returns the zero vector.
		if (this.points_.Count < 4) {
			return;
		}

		// Starting at points_[1] makes distances_[0] zero, since the first sample (t = 0) equals
		// point1.
		var prev = this.points_[1];

		Vector3 point0 = Vector3.zero;
		Vector3 point1 = Vector3.zero;
		Vector3 point2 = Vector3.zero;
		Vector3 point3 = Vector3.zero;

		var result = Vector3.zero;
		float dist = 0;

		for (var idx = 0; idx < this.points_.Count-3; ++idx) {

			// 補間する4点の更新
			point0 = this.points_[idx];
			point1 = this.points_[idx+1];
			point2 = this.points_[idx+2];
			point3 = this.points_[idx+3];

			// t runs 0, 0.1, ... 0.9, and each window's end is sampled by the next window or as
			// the final point. Example: 5 children give 2 windows, 20 samples and the final point,
			// 21 entries.
			for (var s=0;s<(SplinePath.segments);++s) {
				var t = (float)s / SplinePath.segments;
				var t2 = t * t;
				var t3 = t2 * t;
				// catmullrom
				result = 0.5f * ((2 * point1) +(-point0 + point2)*t +(2*point0 - 5*point1 + 4*point2 -point3)*t2 +(-point0 + 3*point1 - 3*point2 + point3)*t3);

				// store position
				this.segmentedPointLocalPositions_.Add(result);

				// compute distance
				dist = Vector3.Distance(prev, result);
				this.distances_.Add(dist);
				this.totalDistance_ += dist;

				// update
				prev = result;
			}
		}

		// 最終点
		this.segmentedPointLocalPositions_.Add(point2);
		dist = Vector3.Distance(prev, point2);
		this.distances_.Add(dist);
		this.totalDistance_ += dist;
	}

	// public
	public Vector3 ComputeWorldPosition(float progress)
	{
		return this.ToWorldPosition(this.ComputeLocalPosition(progress));
	}

	public Vector3 ComputeLocalPosition(float progress)
	{
		float currentDistance = 0f;

		for (var idx = 0; idx < this.distances_.Count; ++idx) {
			var distance = this.distances_[idx];

			// minDistance <= currDistance <= maxDistance のあいだを探す
			currentDistance += distance;
			// This is the cumulative share of total length up to sample idx; the first sample
			// whose share reaches progress is used. Progress above 1 matches none and yields the
			// zero vector.
			float maxDistance = currentDistance / this.totalDistance_;
			if (progress > maxDistance) {
				continue; // continue loop
			}

			// 原点候補
			if (progress == 0) {
				return this.segmentedPointLocalPositions_[0];
			}

			// 候補の始点・終点を線形補間
			float minDistance = (currentDistance - distance) / this.totalDistance_;

			float diff = maxDistance - minDistance;
			// Example: with samples at shares 0.40 and 0.50 and progress 0.45, unit is 0.5, the
			// midpoint between them.
			float unit = (progress - minDistance) / diff;
			var current = this.segmentedPointLocalPositions_[idx-1];
			var next = this.segmentedPointLocalPositions_[idx];
			return Vector3.Lerp(current, next, unit);
		}
		return Vector3.zero;
	}

	public float ComputeProgressOf(int pointIndex)
	{
		// Spline point pointIndex is child pointIndex + 1 and sits at sample pointIndex * 10;
		// summing distances through that sample gives its progress.
		int segmentIndex = pointIndex * SplinePath.segments;
		float d = 0f;
		for (int i = 0; i <= segmentIndex && i < this.distances_.Count; ++i) {
			d += this.distances_[i];
		}
		return d / this.totalDistance_;
	}

	public float ComputeProgressOf(Transform child)
	{
		var pointIndex = this.childs_.IndexOf(child);
		// Child 1 is where the curve starts, so it maps to point index 0 and progress 0.
		var tweenIdx = pointIndex - 1;
		return this.ComputeProgressOf(tweenIdx);
	}
}
