/*
 * One second after starting, disables every MonoBehaviour on every active GameObject except those
 * matched by type name in excludeScripts or by namespace in excludeNamespaces, then turns itself
 * off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableAllScripts : MonoBehaviour {

    public Object[] excludeScripts;
    public string[] excludeNamespaces;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);
        GameObject[] gos = FindObjectsOfType<GameObject>();
        foreach (GameObject g in gos)
        {
            MonoBehaviour[] monos = g.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour m in monos)
            {
                bool exclude = false;
                for (int i = 0; i < excludeScripts.Length; i++)
                {
                    // Type.ToString() includes the namespace, so a script inside one matches only
                    // an entry whose name carries that namespace as well.
                    if (m.GetType().ToString() == excludeScripts[i].name)
                    {
                        exclude = true;
                    }
                }
                for (int i = 0; i < excludeNamespaces.Length; i++)
                {
                    // Compared against the type's namespace, so an entry excludes every script in it.
                    if (m.GetType().Namespace == excludeNamespaces[i])
                    {
                        exclude = true;
                    }
                }

                if (!exclude)
                {
                    m.enabled = false;
                }
            }
        }
        // Runs even if this script's own type was excluded above.
        enabled = false;
    }
}
