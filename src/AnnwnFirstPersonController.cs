using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// The player's view. The player cannot walk, only look: this root turns left and right and the
/// head (the PlayerPicker's transform, whose forward is the aim) turns up and down. PlayerPicker
/// calls UpdateManual each frame; a magnet target pulls the aim while feeding or draining.
/// </summary>
public class AnnwnFirstPersonController : MonoBehaviour
{
    public static bool s_ScreenShotMode = false;

    public Transform head;
    public float lookSpeed = 10.0f;     // Degrees per frame for a full look axis at sensitivity 1
    public float magnetSpeed = 90.0f;   // Degrees per second at full magnet strength
    public float maxPitch = 85.0f;

    float yaw;
    float pitch;
    Vector3 magnetTarget;
    bool magnetActive;

    public void UpdateManual()
    {
        SaveGame save = MenuManager.menu.GetCurrentSave();

        float x = CrossPlatformInputManager.GetAxis("Mouse X");
        float y = CrossPlatformInputManager.GetAxis("Mouse Y");
        if (save.mouseAccel)
        {
            // Fast moves turn further than slow ones.
            x *= 1.0f + Mathf.Abs(x);
            y *= 1.0f + Mathf.Abs(y);
        }
        if (save.invertY)
            y = -y;

        yaw += x * save.sensitivity * lookSpeed;
        pitch -= y * save.sensitivity * lookSpeed;

        if (magnetActive)
        {
            float step = save.magnetStrength * magnetSpeed * Time.deltaTime;
            Vector2 target = AnglesTo(magnetTarget);
            yaw += Mathf.Clamp(Mathf.Repeat(target.y - yaw + 180.0f, 360.0f) - 180.0f, -step, step);
            pitch += Mathf.Clamp(target.x - pitch, -step, step);
        }

        Apply();
    }

    public void SetMagnetTarget(Vector3 target, Vector3 cursor, bool active)
    {
        magnetTarget = target;
        magnetActive = active;
    }

    public void ClearMagnetTarget()
    {
        magnetActive = false;
    }

    public void LookAt(Vector3 point)
    {
        Vector2 angles = AnglesTo(point);
        pitch = angles.x;
        yaw = angles.y;
        Apply();
    }

    // Pitch (down is positive) and yaw that aim the head at a point.
    Vector2 AnglesTo(Vector3 point)
    {
        Vector3 dir = point - head.position;
        float flat = new Vector2(dir.x, dir.z).magnitude;
        return new Vector2(-Mathf.Atan2(dir.y, flat) * Mathf.Rad2Deg, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
    }

    void Apply()
    {
        pitch = Mathf.Clamp(pitch, -maxPitch, maxPitch);
        transform.localRotation = Quaternion.Euler(0.0f, yaw, 0.0f);
        head.localRotation = Quaternion.Euler(pitch, 0.0f, 0.0f);
    }
}
