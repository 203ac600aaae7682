using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// The bank account at an ATM: its balance (args[0]) and an amount to deposit or withdraw.
    /// The server answers each with the new balance.
    /// </summary>
    public class ATMMenu : InputMenu
    {
        [SerializeField] private Text balanceText;
        [SerializeField] private InputField amountInput;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            SetBalance((int)args[0]);
        }

        public void SetBalance(int balance)
        {
            balanceText.text = "$" + balance;
        }

        public void Deposit()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Deposit, Util.TryParseInt(amountInput.text));
        }

        public void Withdraw()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Withdraw, Util.TryParseInt(amountInput.text));
        }
    }
}
