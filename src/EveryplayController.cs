/*
 * Shows the record and replay buttons once recording is reported ready, and switches the record
 * button between its recording and stopped animations. Awake publishes the component through the
 * static Instance field. The animator is fetched only when OnReadyForRecording(true) runs with a
 * record button assigned, so OnRecordStart and OnRecordStop do nothing before that call.
 */
using UnityEngine;

public class EveryplayController : MonoBehaviour
{
    public static EveryplayController Instance;
    public GameObject recordButton;
    private Animator recordButtonAnimator;
    public GameObject replayButton;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Passing false leaves both buttons as they are; it does not hide them.
    /// </summary>
    public void OnReadyForRecording(bool enabled)
    {
        // Enable button only when recording is ready
        if (enabled)
        {
            if (recordButton != null)
            {
                recordButton.SetActive(true);
                recordButtonAnimator = recordButton.GetComponent<Animator>();
            }

            if (replayButton != null)
            {
                replayButton.SetActive(true);
            }
        }
    }

    public void OnRecordStart()
    {
        if(recordButtonAnimator != null)
        {
            // The state names must match states in the button's Animator controller, or Play finds
            // nothing to play.
            recordButtonAnimator.Play("RecButton Recording");
        }
    }

    public void OnRecordStop()
    {
        if (recordButtonAnimator != null)
        {
            recordButtonAnimator.Play("RecButton Stop");
        }
    }

    public void OpenEveryplay()
    {
    }

    public void RecordButton()
    {
    }

    public void WatchLastReplay()
    {
    }
    
    public void Pause()
    {
    }

    public void Resume()
    {
    }

    public void Stop()
    {
    }

	public void SetData(string levelName, string time)
	{
	}
}
