/*
 * Writes "Connected" or "Disconnected" to the Unity console from the two player handlers; callBack
 * is protected, so subclasses can reach it.
 */
using System;
using UnityEngine;

public class GPlayController : MonoBehaviour
{
    public delegate void Delegate();
    protected Delegate callBack;

    private void Start()
    {
        
    }

    private void OnDestroy()
    {

    }

    private void OnPlayerConnected()
    {
        Debug.Log("Connected");
    }

    private void OnPlayerDisconnected()
    {
        Debug.Log("Disconnected");
    }

    public void Connect()
    {
       
    }

    public void Disconnect()
    {
         
    }

    public void Achievements()
    {
       
    }
}
