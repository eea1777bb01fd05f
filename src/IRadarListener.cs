/*
 * Receives enter, stay and exit callbacks from a RadarTrigger, along with the collider involved.
 */
using UnityEngine;


public interface IRadarListener
{
    void OnRadarEnter(Collider other, RadarTrigger sender);
    void OnRadarExit(Collider other, RadarTrigger sender);
    void OnRadarStay(Collider other, RadarTrigger sender);
}
