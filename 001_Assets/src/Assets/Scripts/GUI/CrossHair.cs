/*
 * Switches the crosshair's GUITexture between a normal and an "over" texture, both loaded from
 * Resources at start. The choice depends on whether a ray cast along the player's local down axis
 * hits an object that carries a Target component.
 */
using UnityEngine;

public class CrossHair : MonoBehaviour
{

    private Texture2D normalTexture;
    private Texture2D overTexture;
    private bool over;

    void Start()
    {
        normalTexture = (Texture2D)Resources.Load("Targets/target_normal", typeof(Texture2D));
        overTexture = (Texture2D)Resources.Load("Targets/target_over", typeof(Texture2D));
    }

    void Update()
    {
        Vector3 fwd = Level.CurrentLevel.player.transform.TransformDirection(Vector3.down) * 2.0f;
        // The ray starts 2 units along that axis from the player and is cast onward in the same
        // direction.
        Vector3 fwdPos = Level.CurrentLevel.player.transform.position + fwd;
        RaycastHit hit;

        bool isDanger = false;
        if (Physics.Raycast(fwdPos, fwd, out hit))
        {
            Target target = hit.collider.GetComponent<Target>();
            if (target != null)
            {
                isDanger = true;
            }
        }

        // The texture is reassigned only when the state changes, not every frame.
        if (isDanger)
        {
            if (!over)
            {
                over = true;
                this.guiTexture.texture = overTexture;
            }
        }
        else if (over)
        {
            over = false;
            this.guiTexture.texture = normalTexture;
        }
    }
}
