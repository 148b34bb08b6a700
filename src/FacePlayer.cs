/*
 * Turns this object about its vertical axis toward the object tagged Player, which it looks up by
 * tag until found. A delta above 999 snaps instantly, a smaller positive delta turns at most delta
 * degrees per frame, and zero or less leaves it still.
 */
using UnityEngine;

public class FacePlayer : MonoBehaviour
{
    public float delta = 9999;

    Transform plr;

    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (plr == null)
        {
            GameObject searchPlayer = GameObject.FindGameObjectWithTag("Player");
            if (searchPlayer != null)
                plr = searchPlayer.transform;
        }
        else if (delta > 999)
        {
            Vector3 lookAtTarget = plr.position;
            // Matching the target's height to this object's own keeps the turn level, so the
            // object never tilts up or down.
            lookAtTarget.y = transform.position.y;
            transform.LookAt(lookAtTarget);
        }
        else if (delta > 0f)
        {
            Vector3 lookAtTarget = plr.position;
            lookAtTarget.y = transform.position.y;
            Quaternion targetRotation = Quaternion.LookRotation(lookAtTarget - transform.position);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, delta);
        }
    }
}
