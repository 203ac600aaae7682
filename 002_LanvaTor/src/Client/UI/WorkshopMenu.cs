using System.Collections.Generic;
using LanvaTor.Managers;
using LanvaTor.Steam;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// Lists one page of workshop items for the chosen query, one WorkshopItemNode each. Opened
    /// from the main menu only while Steam is initialized.
    /// </summary>
    public class WorkshopMenu : Menu
    {
        [SerializeField] private RectTransform contentPanel;
        [SerializeField] private WorkshopItemNode itemNode;
        [SerializeField] private Text pageText;

        private readonly List<WorkshopItemNode> nodes = new List<WorkshopItemNode>();
        private QueryType queryType = QueryType.All;
        private uint page = 1;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            Refresh();
        }

        /// <summary>
        /// Takes a QueryType as int so that a button can pass it; the list restarts at page 1.
        /// </summary>
        public void Query(int type)
        {
            queryType = (QueryType)type;
            page = 1;
            Refresh();
        }

        public void NextPage()
        {
            page++;
            Refresh();
        }

        public void PreviousPage()
        {
            if (page > 1)
            {
                page--;
                Refresh();
            }
        }

        private void Refresh()
        {
            pageText.text = page.ToString();
            SteamMain.Instance.Query(queryType, page, Fill);
        }

        private void Fill(List<WorkshopItem> items)
        {
            // The answer can arrive after the menu was closed.
            if (!this)
            {
                return;
            }

            foreach (var node in nodes)
            {
                Destroy(node.gameObject);
            }
            nodes.Clear();

            foreach (var item in items)
            {
                var node = Instantiate(itemNode, contentPanel, false);
                node.Initialize(item);
                nodes.Add(node);
            }
        }
    }
}
