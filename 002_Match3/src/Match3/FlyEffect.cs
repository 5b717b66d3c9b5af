using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Flies its object through points (the target, or a curve), speeding up from startSpeed by
    /// acceleration. On arrival it calls onEndAction, spawns onEnd, and destroys itself after
    /// destroyDelay.
    /// </summary>
    public class FlyEffect : MonoBehaviour
    {
        public float startSpeed = 5;
        public float acceleration = 10;
        public float destroyDelay;
        public GameObject onEnd;
        public List<Vector3> points = new List<Vector3>();
        public Action onEndAction;

        Action<FlyEffect, float> _onUpdate;
        float _time = 1;
        float _elapsed;
        float _speed;
        bool _arrived;

        /// <summary>
        /// time is how long onUpdate's progress takes to grow from 0 to 1.
        /// </summary>
        public static FlyEffect CreateFlyEffect(GameObject prefab, Vector3 from, Vector3 to, Action onEndAction, float time = 1, Action<FlyEffect, float> onUpdate = null)
        {
            FlyEffect effect = Instantiate(prefab, from, Quaternion.identity).GetComponent<FlyEffect>();
            effect.points.Add(to);
            effect.onEndAction = onEndAction;
            effect._time = time;
            effect._onUpdate = onUpdate;
            return effect;
        }

        public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1 - t;
            return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
        }

        void Update()
        {
            if (_arrived)
            {
                destroyDelay -= Time.deltaTime;
                if (destroyDelay <= 0)
                {
                    Destroy(gameObject);
                }
                return;
            }
            // Speed is read on the first frame, as callers may change it after creation.
            _speed = _elapsed == 0 ? startSpeed : _speed + acceleration * Time.deltaTime;
            _elapsed += Time.deltaTime;
            float step = _speed * Time.deltaTime;
            while (points.Count > 0 && step > 0)
            {
                float d = (points[0] - transform.position).magnitude;
                transform.position = Vector3.MoveTowards(transform.position, points[0], step);
                step -= d;
                if (step >= 0)
                {
                    points.RemoveAt(0);
                }
            }
            if (_onUpdate != null)
            {
                _onUpdate(this, Mathf.Clamp01(_elapsed / _time));
            }
            if (points.Count == 0)
            {
                _arrived = true;
                if (onEndAction != null)
                {
                    onEndAction();
                }
                if (onEnd)
                {
                    Instantiate(onEnd, transform.position, Quaternion.identity);
                }
            }
        }
    }
}
