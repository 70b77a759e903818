/*
 * Starts the enter or exit clip of the mission panels on one assigned Animation.
 */
using UnityEngine;

public class UIIngameMissions : MonoBehaviour
{
    public Animation panelsAnim;

    public void PlayEnterAnim()
    {
        panelsAnim.Play("GameMissionPanelAnimEnter");
    }

    public void PlayExitAnim()
    {
        panelsAnim.Play("GameMissionPanelAnimExit");
    }
}
