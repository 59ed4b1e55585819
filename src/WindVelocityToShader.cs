/*
 * Each physics step, passes the body's velocity as xyz and its speed as w to the material's
 * _WindDir vector.
 */
using UnityEngine;

public class WindVelocityToShader : MonoBehaviour
{
    public Material material;
    public Rigidbody rigid;

    Vector4 windDir;

    private void FixedUpdate()
    {
        windDir = new Vector4(rigid.velocity.x, rigid.velocity.y, rigid.velocity.z, rigid.velocity.magnitude);
        material.SetVector("_WindDir", windDir);
    }
}
