// Stand-in for Unity's UnityEngine (Camera, colliders, renderers, Animator, ParticleSystem): a plain replacement so the game's scripts run outside Unity; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 1f;

        // A plain orthographic mapping centred on the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = Screen.height / (2f * orthographicSize);
            return new Vector3((position.x - c.x) * k + Screen.width / 2f, (position.y - c.y) * k + Screen.height / 2f, position.z - c.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public Color startColor { get; set; }

        public Color endColor { get; set; }

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class Animator : Behaviour
    {
        // Stand-in record: the state it was last told to play.
        public string playedState;

        public void Play(string stateName) => playedState = stateName;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
