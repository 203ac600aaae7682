/*
 * Shows a ten-second yes/no vote that is answered by button or by PageUp/PageDown. Initialize
 * stores the manager, sets the deadline, zeroes the tallies and starts two coroutines: a countdown
 * that closes the panel, and key polling. VoteYes and VoteNo each send one reliable opcode to the
 * server through manager.clManager and lock both buttons. Subclasses call the base Initialize,
 * then set voteText.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;

namespace LanvaTor.Client.UI
{
    public class VotePanel : SubPanel
    {
        private ShManager manager;

        [SerializeField] protected Text voteText;
        [SerializeField] protected Text timerText;
        [SerializeField] protected Button yesButton;
        [SerializeField] protected Button noButton;
        [SerializeField] protected Text yesResult;
        [SerializeField] protected Text noResult;

        protected float timeOut;

        public virtual void Initialize(ShManager manager, int ID)
        {
            this.manager = manager;
            timeOut = Time.time + 10;
            UpdateResult(0, 0);
            StartCoroutine(UpdateTimer());
            StartCoroutine(GetVote());
        }

        public IEnumerator GetVote()
        {
            // Waits one frame first so the key press that opened the panel is not counted. PageUp
            // votes yes, PageDown votes no; after either, or a vote by button, the loop ends.
            do
            {
                yield return null;
                // Both vote paths disable the buttons, so polling stops once a vote is cast by
                // clicking.
                if (!yesButton.interactable) yield break;
                if (Input.GetKeyDown(KeyCode.PageUp))
                { VoteYes(); yield break; }
            } while (!Input.GetKeyDown(KeyCode.PageDown));
            VoteNo();
        }

        public void VoteYes()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.VoteYes);
            yesButton.interactable = false;
            noButton.interactable = false;
        }

        public void VoteNo()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.VoteNo);
            yesButton.interactable = false;
            noButton.interactable = false;
        }

        private IEnumerator UpdateTimer()
        {
            WaitForSeconds delay = new WaitForSeconds(1);
            while (Time.time < timeOut)
            {
                // Truncates, so 9.6 s left shows as 9.
                timerText.text = ((int)(timeOut - Time.time)).ToString();
                yield return delay;
            }
            // Destroying the panel also stops the GetVote coroutine.
            Cancel();
        }

        public void UpdateResult(int yes, int no)
        {
            // Each tally sits above its key hint.
            yesResult.text = yes + "\n(PgUp)";
            noResult.text = no + "\n(PgDn)";
        }
    }
}
