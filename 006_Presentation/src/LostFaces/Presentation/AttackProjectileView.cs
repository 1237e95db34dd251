/*
 * Animates an attack projectile along a quadratic Bezier curve between two points. Init scales it
 * by damage and rolls a random curve shape, which SetProgress reuses to place the sprite at t and
 * pass the travel direction to the shader. Arrive hides the sprite, stops trail and sparks, and
 * destroys the object after the linger delay.
 */
using UnityEngine;

namespace LostFaces.Presentation
{
    public sealed class AttackProjectileView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer projectileRenderer;
        [SerializeField] private TrailRenderer trail;
        [SerializeField] private ParticleSystem sparks;

        [SerializeField] private float arcHeight = 0.6f;
        [SerializeField, Range(0f, 1f)] private float arcVariance = 0.4f;
        [SerializeField, Range(0f, 180f)] private float launchSpreadDegrees;
        [SerializeField] private float lingerSeconds = 0.5f;

        [SerializeField] private float minScale = 1f;
        [SerializeField] private float maxScale = 3f;
        [SerializeField] private int minDamage = 1;
        [SerializeField] private int maxDamage = 6;

        private static readonly int TargetDirId = Shader.PropertyToID("_TargetDir");

        private MaterialPropertyBlock _mpb;
        private float _bend;
        private float _spreadAngle;
        private float _reach;
        private bool _launchArc;

        public void Init(int damage, bool direct)
        {
            // Damage maps linearly onto scale and clamps at the ends: with the defaults, damage 1
            // gives 1, 6 gives 3, and 3.5 gives 2.
            transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale,
                Mathf.InverseLerp(minDamage, maxDamage, damage));

            // Launch mode puts the control point out from the start, so the shot leaves at a
            // random angle off the heading and then curves into the target.
            _launchArc = !direct && launchSpreadDegrees > 0f;
            if (_launchArc)
            {
                _spreadAngle = Random.Range(-launchSpreadDegrees, launchSpreadDegrees);
                _reach = arcHeight * (1f + Random.Range(-arcVariance, arcVariance));
                _bend = 0f;
                return;
            }

            // Otherwise the curve bows to a random side of the midpoint; a direct shot gets zero
            // bend and flies straight.
            _bend = direct ? 0f : arcHeight * (1f + Random.Range(-arcVariance, arcVariance)) * (Random.value < 0.5f ? 1f : -1f);
            _spreadAngle = Random.Range(-launchSpreadDegrees, launchSpreadDegrees);
            _reach = 0f;
        }

        public void SetProgress(Vector3 from, Vector3 to, float t)
        {
            var dir = to - from;
            // Falls back to +X when both points coincide, so the zero vector is never normalized.
            var heading = dir.sqrMagnitude > 0.000001f ? dir.normalized : Vector3.right;

            Vector3 control;
            if (_launchArc)
            {
                var launchDir = Quaternion.Euler(0f, 0f, _spreadAngle) * heading;
                control = from + launchDir * _reach;
            }
            else
            {
                var mid = (from + to) * 0.5f;
                var normal = new Vector3(-heading.y, heading.x, 0f);
                control = mid + Quaternion.Euler(0f, 0f, _spreadAngle) * normal * _bend;
            }

            var omt = 1f - t;
            // At t 0.5 the point is a quarter from, half control and a quarter to.
            transform.position = omt * omt * from + 2f * omt * t * control + t * t * to;

            var tangent = 2f * omt * (control - from) + 2f * t * (to - control);
            UpdateFacing(tangent);
        }

        public void Arrive()
        {
            projectileRenderer.enabled = false;
            trail.emitting = false;
            sparks.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Destroy(gameObject, lingerSeconds);
        }

        private void UpdateFacing(Vector3 dir)
        {
            // A zero tangent leaves the previous direction in place.
            if (dir.sqrMagnitude < 0.000001f) return;
            dir.Normalize();
            _mpb ??= new MaterialPropertyBlock();
            // Reading first keeps other values already set on the renderer.
            projectileRenderer.GetPropertyBlock(_mpb);
            _mpb.SetVector(TargetDirId, new Vector4(dir.x, dir.y, 0f, 0f));
            projectileRenderer.SetPropertyBlock(_mpb);
        }
    }
}
