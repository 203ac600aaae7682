/*
 * Unity component that holds a list of actions. Initialize must run before anything reads the
 * list, because it creates the list and then lets the overridable RefreshActions fill it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Utility;

namespace LanvaTor.Client.Buttons
{
    public class ClActionable : MonoBehaviour
    {
        public List<Action> actions;

        public virtual void RefreshActions() { }

        public virtual void Initialize()
        {
            actions = new List<Action>();
            RefreshActions();
        }
    }
}
