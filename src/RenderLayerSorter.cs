/*
 * Each LateUpdate, it sorts the active sortables registered for this camera's sorting layer by how
 * far they lie along the camera's horizontal forward direction. It then gives them consecutive
 * sorting orders, so farther objects get lower orders and draw first. Objects are
 * insertion-sorted, using a binary search, into two parallel lists kept in descending distance
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityToolbag;

[RequireComponent(typeof(Camera))]
public class RenderLayerSorter : MonoBehaviour
{
    public static RenderLayerSorter Instance { get; private set; }

    [SortingLayer, SerializeField]
    private int sortingLayerId = 0;

	int sortingLayerId_;

	Transform cTransform_;

    /// <summary>
    /// Parallel to renderObjectDists_, where index i holds this object's distance; both lists are
    /// rebuilt every frame.
    /// </summary>
    List<RenderLayerSortable> renderObjects_ = new List<RenderLayerSortable>(350);
    List<float> renderObjectDists_ = new List<float>(350);

	void Awake()
    {
        RenderLayerSorter.Instance = this;
        this.cTransform_ = this.transform;
		this.sortingLayerId_ = this.sortingLayerId;
	}

	static float GetDistanceOf(RenderLayerSortable obj, Vector3 basePos, Vector3 dir)
    {
		var pos = obj.GetCachedPosition();
		var dirToObj = basePos - pos;
		// Zeroing y on this local copy makes height irrelevant. The caller passes the negated
		// forward, so the dot product grows the farther the object lies in front of the camera.
		dir.y = 0;
		var dist = Vector3.Dot(dirToObj, dir);
		return dist;
	}

	void LateUpdate()
    {
		var list = RenderLayerRegistry.GetSortableListRef(this.sortingLayerId_);
        if (list == null) {
			return;
		}

        this.renderObjects_.Clear();
        this.renderObjectDists_.Clear();

		var basePos = this.cTransform_.position;
		var baseForward = -this.cTransform_.forward;

        int numObjs = list.Count;
        for (int objIdx = 0; objIdx < numObjs; ++objIdx) {
			var obj = list[objIdx];
			// Skipped objects keep whatever order they were last given.
			if (!obj.isActiveAndEnabled) {
				continue;
			}
            obj.RefreshCachedPosition();

			var dist = GetDistanceOf(obj, basePos, baseForward);
            dist += obj.addDistance;

            int insertPos = 0;
            int nObjs = this.renderObjectDists_.Count;
            if (nObjs > 0) {
                // 二分探索
                int l = 0, r = nObjs-1;
                // Finds the slot in the largest-first list. Example: [5, 3, 1] with a new 4 gives
                // l=0, r=2; index 1 holds 3 <= 4, so r becomes 0 and the loop ends. Since 5 > 4,
                // insertPos is 1 and the list becomes [5, 4, 3, 1].
                while (l != r) {
                    int checkIdx = (int)((l + r) * 0.5f);
                    float checkDist = this.renderObjectDists_[checkIdx];

                    if (checkDist <= dist) {
                        r = Mathf.Max(l, checkIdx - 1);
                    } else if (checkDist > dist ) {
                        l = Mathf.Min(r, checkIdx + 1);
                    } 
                }

                float ld = this.renderObjectDists_[l];
                if (ld > dist) {
                    // left
                    insertPos = l + 1;
                } else {
                    // right
                    insertPos = l;
                }
            }
            this.renderObjects_.Insert(insertPos, obj);
            this.renderObjectDists_.Insert(insertPos, dist);
        }

        // Order 0 goes to the farthest object, so nearer ones draw over it.
        int order = 0;
        for (int idx = 0; idx < this.renderObjects_.Count; ++idx) {
            this.renderObjects_[idx].SetRenderOrder(order++);
        }
    }
}
