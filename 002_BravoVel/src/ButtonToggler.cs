/*
 * Each click on this object's UIButton flips between the stateOn and stateOff objects, starting
 * from startState.
 */
using UnityEngine;

public class ButtonToggler : MonoBehaviour
{
	private UIButton mpButton;
	private bool currentState;

	public GameObject stateOn;
	public GameObject stateOff;
	public bool startState;

	void OnEnable()
	{
		// mpButton is null only on the first enable, so the click handler is added and startState
		// applied just once; later re-enables keep the current state.
		if (mpButton == null)
		{	
			mpButton = GetComponent<UIButton>();
			EventDelegate.Add(mpButton.onClick, new EventDelegate.Callback(ChangeState));

			SetState(startState);
		}
	}

	public void ChangeState()
	{	
		SetState(!currentState);
	}

	private void SetState(bool state)
	{
		currentState = state;

		stateOn.SetActive(currentState);
		stateOff.SetActive(!currentState);
	}
}
