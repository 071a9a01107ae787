/*
 * Binds draggable sensor icons to body-position slots and tracks which sensor address holds which
 * slot. An index into bodyPositionRTs is cast straight to BodyPos, so the array order must match
 * the enum values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBodyManager : MonoBehaviour
{
    private static UIBodyManager instance;
    public static UIBodyManager Instance {get{return instance;}}

    public RectTransform[] bodyPositionRTs;
    public Transform root;
    /// <summary>
    /// Maps a sensor address to its bound slot. A slot counts as taken if any entry holds it.
    /// </summary>
    public Dictionary<string, BodyPos> boundedBodyPosition = new Dictionary<string, BodyPos>();


    private void Awake() {
        // Each Awake overwrites the static reference, so the last instance to wake is the one that
        // Instance returns.
        instance = this;
    }

    /// <summary>
    /// Called on pointer release. Snaps the sensor to the nearest free slot if one is near enough,
    /// and otherwise sends it home and drops its binding.
    /// </summary>
    public void CalcSensorPosition(RectTransform RT)
    {
     
        float minDistance = Mathf.Infinity;
        int minIndex = -1;
        // Inactive slots and slots already bound in boundedBodyPosition are skipped.
        for(int i = 0; i < bodyPositionRTs.Length; i++)
        {
            var otherRT = bodyPositionRTs[i];
            
            if(!otherRT.gameObject.activeSelf)
                continue;

            if(boundedBodyPosition.ContainsValue((BodyPos)i))
                continue;
            
            float distance = Mathf.Abs(Vector3.Distance(RT.position, otherRT.position));
            // Only slots closer than one world unit qualify, and the nearest of them wins. For
            // example, at distances 0.7 to slot 0 and 0.4 to slot 2, slot 2 is chosen.
            if(distance < 1 && distance < minDistance)
            {
                minDistance = distance;
                minIndex = i;
            }
        }

        var uiController = RT.GetComponent<UISensorController>();
        // The address is either added or reassigned, so each sensor holds at most one slot.
        if(minIndex != -1)
        {
            uiController.SetRT(bodyPositionRTs[minIndex], (BodyPos)minIndex);
            
            
            if(boundedBodyPosition.ContainsKey(uiController.address))
            {
                boundedBodyPosition[uiController.address] = (BodyPos)minIndex;
            }
            else
            {
                boundedBodyPosition.Add(uiController.address, (BodyPos)minIndex);
            }


        }
        else
        {
            uiController.BackToInitRT();
            // Removing an address that was never bound is harmless for a Dictionary.
            boundedBodyPosition.Remove(uiController.address);
        }
    }

    /// <summary>
    /// Places an unbound sensor into the first free slot, in the order RightShank, LeftShank,
    /// Pelvic. It does nothing if the sensor is already bound or all three slots are taken.
    /// </summary>
    public void AutoBinding(RectTransform RT)
    {
        var uiController = RT.GetComponent<UISensorController>();
        
        if(!boundedBodyPosition.ContainsKey(uiController.address))
        {
            if(!boundedBodyPosition.ContainsValue(BodyPos.RightShank))
            {
                uiController.SetRT(bodyPositionRTs[(int)BodyPos.RightShank], BodyPos.RightShank);
                boundedBodyPosition.Add(uiController.address, BodyPos.RightShank);
            }
            else if(!boundedBodyPosition.ContainsValue(BodyPos.LeftShank))
            {
                uiController.SetRT(bodyPositionRTs[(int)BodyPos.LeftShank], BodyPos.LeftShank);
                boundedBodyPosition.Add(uiController.address, BodyPos.LeftShank);
            }
            else if(!boundedBodyPosition.ContainsValue(BodyPos.Pelvic))
            {
                uiController.SetRT(bodyPositionRTs[(int)BodyPos.Pelvic], BodyPos.Pelvic);
                boundedBodyPosition.Add(uiController.address, BodyPos.Pelvic);
            }
            
            

        }
    }
}
