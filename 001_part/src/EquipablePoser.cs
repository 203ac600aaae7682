using System;
using System.Linq;
using LanvaTor.Required;
using UnityEngine;
using UnityEngine.UI;

public class EquipablePoser : MonoBehaviour
{
    [SerializeField]
    private Dropdown gripDropdown;
    [SerializeField]
    private Animator poserAnimator;
    
    private void Start()
    {
        // fill dropdown menu with the given grip options from our mega list of options
        gripDropdown.AddOptions(Enum.GetNames(typeof(Grip)).ToList());
    }
    
    public void UpdateGripAnimation()
    {
        // Dropdown index is passed as the grip number, so option order must match the Grip enum
        // order added in Start; values must be sequential from zero.
        poserAnimator.SetInteger(Constants.gripParameter, gripDropdown.value);
        // Set the grip before firing the trigger so the transition reads the new value.
        poserAnimator.SetTrigger(Constants.startSwitchParameter);
    }
}
