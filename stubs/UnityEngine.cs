// Stand-in for the Unity engine: only the members that the project calls. No engine runs behind it.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static implicit operator bool(Object obj)
        {
            // This is only a null check; Unity's conversion also gives false for a destroyed
            // object.
            return obj != null;
        }
    }

    public class MonoBehaviour : Object
    {
        public bool enabled { get; set; } = true;

        // The engine calls Start, Update and FixedUpdate by name, whatever their access.
        public void SendMessage(string methodName)
        {
            // A method that does not exist throws here, unlike Unity, which logs an error instead.
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys;
        }

        // Linear between keys, holding the end values past them.
        public float Evaluate(float time)
        {
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            for (int i = 1; i < _keys.Length; i++)
            {
                if (time <= _keys[i].time)
                {
                    Keyframe from = _keys[i - 1];
                    return from.value + (_keys[i].value - from.value) * (time - from.time) / (_keys[i].time - from.time);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }
}
