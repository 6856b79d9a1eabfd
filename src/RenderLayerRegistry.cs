/*
 * Keeps, per sorting layer id, the RenderLayerSortable components that take dynamic ordering.
 * Sortables add and remove themselves on enable and disable, and RenderLayerSorter reads a layer's
 * list each frame.
 */
using System.Collections.Generic;

public static class RenderLayerRegistry
{
	private static Dictionary<int, List<RenderLayerSortable>> registry_ = new Dictionary<int, List<RenderLayerSortable>>();

	public static void AddSortable(int sortingLayerId, RenderLayerSortable sortable)
	{
		List<RenderLayerSortable> sortableList = null;
		// A layer's list is created on first add; the same sortable added twice appears twice.
		if (!RenderLayerRegistry.registry_.TryGetValue(sortingLayerId, out sortableList)) {
			sortableList = new List<RenderLayerSortable>();
			RenderLayerRegistry.registry_.Add(sortingLayerId, sortableList);
		}
		sortableList.Add(sortable);
	}

	public static void RemoveSortable(int sortingLayerId, RenderLayerSortable sortable)
	{
		List<RenderLayerSortable> sortableList = null;
		if (!RenderLayerRegistry.registry_.TryGetValue(sortingLayerId, out sortableList)) {
            return;
        }
		sortableList.Remove(sortable);
        // Empty lists are dropped, so GetSortableListRef returns null for a layer with no
        // sortables.
        if (sortableList.Count == 0) {
            RenderLayerRegistry.registry_.Remove(sortingLayerId);
        }
	}

    public static List<RenderLayerSortable> GetSortableListRef(int sortingLayerId)
    {
        // Hands out the stored list itself, which changes as sortables are enabled or disabled.
        return RenderLayerRegistry.registry_.GetValue(sortingLayerId, null);
    }
}
