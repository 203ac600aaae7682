/*
 * Drives an emergency vehicle's siren on the client. ClActivateEntity reads the initial siren flag
 * from the activation data and then starts a coroutine that runs every physics step. That
 * coroutine plays or stops the siren audio and shows or hides the spinning lights. The flag lives
 * on the ShEmergencyVehicle, and this class writes it only in ClActivateEntity and SetSiren. The
 * two menu actions never change the flag themselves; they only send the requested value to the
 * server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Holds the two labels for the siren actions, which RefreshActions reads through
    /// ClManager.emergencyVehicleButtons.
    /// </summary>
    public class EmergencyVehicleButtons : ActionableButtons
    {
        public Translation sirenOn;
        public Translation sirenOff;
    }

    public class ClEmergencyVehicle : ClVehicle
    {
        /// <summary>
        /// Opcode byte sent with every siren request; both actions use it and differ only in the
        /// boolean payload.
        /// </summary>
        const byte sirenPacket = (byte)ReceiveOpcodes.SetSiren;

        [SerializeField]
        protected ShEmergencyVehicle emergencyVehicle;

        public GameObject policeLightsObject;
        [SerializeField]
        protected Transform policeLightsT;

        [SerializeField]
        protected AudioSource sirenSound;

        public override void RefreshActions()
        {
            base.RefreshActions();

            // Each action pairs a label, a test that decides whether it is offered, and the
            // callback that runs it. The two tests need opposite siren states, so at most one
            // siren action is offered at a time.
            actions.Add(new Action(ClManager.emergencyVehicleButtons.sirenOn, new MyCallbackReturnBool(SirenOnTest), new MyCallback(SirenOnAction)));
            actions.Add(new Action(ClManager.emergencyVehicleButtons.sirenOff, new MyCallbackReturnBool(SirenOffTest), new MyCallback(SirenOffAction)));
        }

        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);

            // Read after the base class has consumed its fields, matching the siren value that
            // SvEmergencyVehicle.ActivateParameters places last, in slot 10.
            emergencyVehicle.siren = reader.ReadBoolean();

            StartCoroutine(SirenRunning());
        }

        public void SetSiren(bool setting)
        {
            emergencyVehicle.siren = setting;
        }

        /// <summary>
        /// Every physics step, matches audio and lights to the siren state. The siren counts as on
        /// only while the flag is set and the vehicle is not dead. The loop has no exit condition.
        /// </summary>
        IEnumerator SirenRunning()
        {
            WaitForFixedUpdate delay = new WaitForFixedUpdate();
            while (true)
            {
                if (emergencyVehicle.siren && !movable.IsDead())
                {
                    // Guarded so a clip that is already playing is not restarted from the
                    // beginning each step.
                    if(!sirenSound.isPlaying)
                        sirenSound.Play();

                    policeLightsObject.SetActive(true);
                    // Spins the lights about the local Y axis at 400 degrees per second of game
                    // time. For example, at Time.time 1.5 the yaw is 600 degrees, which is the
                    // same heading as 240.
                    policeLightsT.localEulerAngles = new Vector3(0, (Time.time % 360) * 400, 0);
                }
                else
                {
                    if (sirenSound.isPlaying)
                        sirenSound.Stop();

                    policeLightsObject.SetActive(false);
                }

                yield return delay;
            }
        }

        protected bool SirenOnTest()
        {
            // Offered only when the local player is the active controller and the siren is off.
            return emergencyVehicle.ActiveController() == clManager.myPlayer && !emergencyVehicle.siren;
        }

        protected void SirenOnAction()
        {
            // Sent on the reliable channel; this call does not change the local flag.
            clManager.SendToServer(Channel.Reliable, sirenPacket, true);
        }

        protected bool SirenOffTest()
        {
            return emergencyVehicle.ActiveController() == clManager.myPlayer && emergencyVehicle.siren;
        }

        protected void SirenOffAction()
        {
            clManager.SendToServer(Channel.Reliable, sirenPacket, false);
        }
    }
}
