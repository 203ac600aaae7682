/*
 * Inventory item button. Initialize casts the button info to ItemInfo, places the button among its
 * siblings by name, loads a snapshot texture of the item and fills the count and value labels.
 * Hovering creates a tooltip copy under the manager's UI rect, coloured yellow for illegal items,
 * and leaving the button or destroying it removes that copy. GetTargetActionable spawns a copy of
 * the item under the button and initializes it with the same info.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LanvaTor.Client.UI;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Entities;
using LanvaTor.Client.Builder;


namespace LanvaTor.Client.Buttons
{
    public class ClItemButton : ClButton, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private RawImage image;

        [SerializeField]
        private Text valueLabel;

        [SerializeField]
        private Text countLabel;

        [SerializeField]
        protected Text tooltip;
        /// <summary>
        /// Holds the live tooltip instance, or null when none is shown. ShowTooltip checks it so
        /// that repeated pointer-enter events don't stack copies.
        /// </summary>
        private Text tooltipText;

        public ItemInfo itemInfo;

        /// <summary>
        /// Snapshot texture from AssetSnapshot, which this button destroys in OnDestroy.
        /// </summary>
        Texture loadedSnapshot;

        /// <summary>
        /// Runs the tooltip cleanup and texture release in that order.
        /// </summary>
        protected void OnDestroy() // Just before object is destroyed
        {
            DestroyTooltip();
            // Destroys the texture and clears the image reference, so the RawImage isn't left
            // pointing at a destroyed texture.
            if (loadedSnapshot)
            {
                Destroy(loadedSnapshot);
                loadedSnapshot = null;
                image.texture = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowTooltip();
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            DestroyTooltip();
        }

        void ShowTooltip()
        {
            // Creates the tooltip only when none exists. It is built at the button's position as a
            // child of the manager's UI rect.
            if (!tooltipText)
            {
                tooltipText = Instantiate(tooltip, buttonTransform.position, Quaternion.identity, buttonInfo.manager.clManager.uiRect);
                // Illegal items get a yellow tooltip; other items keep the prefab's colour.
                if (itemInfo.invItem.item.illegal) tooltipText.color = Color.yellow;
                tooltipText.text = itemInfo.invItem.item.GetTooltip();
            }
        }

        void DestroyTooltip()
        {
            if (tooltipText)
            {
                Destroy(tooltipText.gameObject);
                tooltipText = null;
            }
        }

         public override void Initialize(ButtonInfo buttonInfo) // Initialize variables
        {
            base.Initialize(buttonInfo);

            itemInfo = (ItemInfo)buttonInfo;

            var siblingIndex = 0;
            name = itemInfo.objectName;// sort alphabetically BEGIN
            // Counts the children whose names sort before this one and stops at the first that
            // sorts at or after it. For example, children Apple and Carrot with the name Banana
            // give index 1. The order holds as long as every child is placed this way.
            foreach (Transform child in buttonInfo.parent)
            {
                if (string.Compare(name, child.name) <= 0)
                    break;
                siblingIndex++;
            }
            // Moves the button to the computed slot, keeping the list alphabetical.
            buttonTransform.SetSiblingIndex(siblingIndex);// sort alphabetically END

            // The texture is assigned only when a snapshot came back, so otherwise the image keeps
            // its default.
            loadedSnapshot = AssetSnapshot.GetSnapshot(itemInfo.invItem.item.gameObject);
            if (loadedSnapshot)
                image.texture = loadedSnapshot;


            // A count of zero or less leaves the count label as it was.
            if (itemInfo.invItem.count > 0)
                countLabel.text = itemInfo.invItem.count.ToString();
            // The value label is filled only when the info asks for it, as a dollar sign followed
            // by the current value.
            if (itemInfo.showValue)
                valueLabel.text = "$" + itemInfo.invItem.currentValue.ToString();
        }

        protected override ClActionable GetTargetActionable()
        {
            var info = (ItemInfo)buttonInfo;
            // Every call instantiates a new copy of the item under the button and returns that
            // copy's clItem.
            var item = Instantiate(info.invItem.item, buttonTransform).clItem;
            item.InitializeButton(info);
            return item;
        }
    }

}
