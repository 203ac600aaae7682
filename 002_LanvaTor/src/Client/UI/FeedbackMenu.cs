/*
 * Asks the player for a rating, switching the rate panel to either a store panel or a feedback
 * panel. Each final choice stores the "DontAsk" preference as 1 and may open a web page. It then
 * returns to the main or pause menu through ShowMainMenu.
 */
using UnityEngine;

namespace LanvaTor.Client.UI
{
	public class FeedbackMenu : Menu
	{
        [SerializeField]private GameObject rateObject;
        [SerializeField]private GameObject storeObject;
        [SerializeField]private GameObject feedbackObject;

        public void Store()
        {
            rateObject.SetActive(false);
            storeObject.SetActive(true);
        }

        public void Feedback()
        {
            rateObject.SetActive(false);
            feedbackObject.SetActive(true);
        }

        public void StoreLink()
        {
            SetDontAsk();
            Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID/#review_create");

            ShowMainMenu();
        }

        public void FeedbackLink()
        {
            SetDontAsk();
            Application.OpenURL("https://game.example/feedback");

            ShowMainMenu();
        }

        public void DontAsk()
        {
            SetDontAsk();

            ShowMainMenu();
        }

        void SetDontAsk()
        {
            PlayerPrefs.SetInt("DontAsk", 1);
        }
    }
}
