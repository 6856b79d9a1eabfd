// Stand-in for the Unity engine (the host): Transform and RectTransform, with a parent chain.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] internal Transform parent_;
		[NonSerialized] internal List<Transform> children_ = new List<Transform>();

		Vector3 localPosition_;
		Quaternion localRotation_ = Quaternion.identity;
		Vector3 localScale_ = Vector3.one;

		public Vector3 localPosition
		{
			get { return localPosition_; }
			set { localPosition_ = value; }
		}

		public Vector3 localScale
		{
			get { return localScale_; }
			set { localScale_ = value; }
		}

		public Transform parent
		{
			get { return parent_; }
		}

		public Vector3 position
		{
			get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
			set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public int childCount
		{
			get { return children_.Count; }
		}

		public Transform GetChild(int index)
		{
			return children_[index];
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place in this stub, unlike Unity, which reorders it among
			// the scene's root objects.
			if (parent_ == null)
			{
				return;
			}
			parent_.children_.Remove(this);
			parent_.children_.Insert(Math.Min(index, parent_.children_.Count), this);
		}

		/// <summary>
		/// When worldPositionStays is true, this stub keeps world position and rotation but not
		/// world scale, unlike Unity, which also adjusts local scale.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var worldPosition = position;
			var worldRotation = rotation;
			if (parent_ != null)
			{
				parent_.children_.Remove(this);
			}
			parent_ = newParent;
			if (parent_ != null)
			{
				parent_.children_.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			var p = localRotation_ * Vector3.Scale(localScale_, point) + localPosition_;
			return parent_ == null ? p : parent_.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			var p = parent_ == null ? point : parent_.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotation_) * (p - localPosition_);
			return new Vector3(p.x / localScale_.x, p.y / localScale_.y, p.z / localScale_.z);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation_ = localRotation_ * Quaternion.AngleAxis(angle, axis);
		}

		// A RectTransform added to a GameObject replaces its Transform, as in Unity.
		internal void TakePlaceOf(Transform old)
		{
			localPosition_ = old.localPosition_;
			localRotation_ = old.localRotation_;
			localScale_ = old.localScale_;
			parent_ = old.parent_;
			if (parent_ != null)
			{
				parent_.children_[parent_.children_.IndexOf(old)] = this;
			}
			children_ = old.children_;
			foreach (var child in children_)
			{
				child.parent_ = this;
			}
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }

		/// <summary>
		/// Here anchoredPosition is just localPosition, while Unity measures it from the anchor
		/// reference point.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return localPosition; }
			set { localPosition = value; }
		}
	}
}
