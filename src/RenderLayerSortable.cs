/*
 * Marks a renderer or canvas for ordering within a sorting layer. With staticOrder set, it applies
 * renderOrder once in Awake and never registers. Otherwise it registers with RenderLayerRegistry
 * while enabled, and RenderLayerSorter refreshes its cached position and assigns its order through
 * SetRenderOrder.
 */
using UnityEngine;
using UnityToolbag;

[DisallowMultipleComponent]
public class RenderLayerSortable : MonoBehaviour
{
    Renderer cRenderer_;
    Canvas cCanvas_;

    /// <summary>
    /// Added to the distance the sorter computes, shifting this object's place in the order.
    /// </summary>
    public float addDistance = 0f;
    public int renderOrder = 0;

    [SerializeField, SortingLayer]
    int sortingLayerId = 0;

    [SerializeField]
    bool staticOrder = false;

    int sortingLayerId_;
    bool staticOrdered_;

    RenderLayerSorter parent_;
    Vector3 cachedPosition;

    void Awake()
    {
        this.cRenderer_ = this.GetComponent<Renderer>();
        this.cCanvas_ = this.GetComponent<Canvas>();

        // Copied in Awake, which runs before OnEnable, so adding and removing use the same layer
        // id even if the serialized fields change later.
        this.sortingLayerId_ = this.sortingLayerId;
        this.staticOrdered_ = this.staticOrder;

        if (this.staticOrdered_) {
            this.SetRenderOrder(this.renderOrder);
        }
    }

    void OnEnable()
    {
        if (this.staticOrdered_) {
            return;
        }

        RenderLayerRegistry.AddSortable(this.sortingLayerId_, this);
    }

    void OnDisable()
    {
        if (this.staticOrdered_) {
            return;
        }

        RenderLayerRegistry.RemoveSortable(this.sortingLayerId_, this);
    }

    public void RefreshCachedPosition()
    {
        this.cachedPosition = this.transform.position;
    }

    public Vector3 GetCachedPosition()
    {
        return this.cachedPosition;
    }

    public void SetRenderOrder(int order)
    {
        // A Renderer takes precedence over a Canvas; with neither, only renderOrder is updated.
        if (this.cRenderer_ != null) {
            this.cRenderer_.sortingLayerID = this.sortingLayerId_;
            this.cRenderer_.sortingOrder = order;
        } else if (this.cCanvas_ != null) {
            // overrideSorting lets a nested canvas apply its own sorting layer and order.
            this.cCanvas_.overrideSorting = true;
            this.cCanvas_.sortingLayerID = this.sortingLayerId_;
            this.cCanvas_.sortingOrder = order;
        }

        this.renderOrder = order;
    }
}
