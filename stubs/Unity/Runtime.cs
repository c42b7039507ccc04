// Stand-in for UnityEngine's Time, Input, KeyCode, Random, Screen and Physics, driven by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        // The clock itself, kept in double as Unity keeps it, so a long session's frames do not round away.
        private static double s_time;

        /// <summary>Host hook: advances the clock by one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            s_time += dt;
            time = (float)s_time;
            deltaTime = dt;
            unscaledDeltaTime = dt;
            frameCount++;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();

        /// <summary>Host hook: the key counts as down (and held) until EndFrame.</summary>
        public static void Press(KeyCode key)
        {
            s_pressed.Add(key);
        }

        private static Vector3 s_mouse;
        private static bool s_button0, s_button0Down, s_button0Up;
        private static float s_wheel;

        /// <summary>Host hook: the pointer moves to this screen point (pixels from the lower left) and stays there.</summary>
        public static void MoveMouse(Vector2 screenPoint)
        {
            s_mouse = screenPoint;
        }

        /// <summary>Host hook: mouse button 0 goes down (down this frame, then held) or up (up this frame).</summary>
        public static void SetMouseButton0(bool held)
        {
            if (held == s_button0)
            {
                return;
            }
            s_button0 = held;
            s_button0Down = held;
            s_button0Up = !held;
        }

        /// <summary>Host hook: the wheel turns by delta during this frame.</summary>
        public static void Scroll(float delta)
        {
            s_wheel = delta;
        }

        /// <summary>Host hook: releases every key pressed this frame; button edges and the wheel last one frame.</summary>
        public static void EndFrame()
        {
            s_pressed.Clear();
            s_button0Down = false;
            s_button0Up = false;
            s_wheel = 0f;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_pressed.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return s_pressed.Contains(key);
        }

        public static Vector3 mousePosition
        {
            get { return s_mouse; }
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_button0;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_button0Down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_button0Up;
        }

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? s_wheel : 0f;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        public static float value
        {
            get { return (float)s_random.NextDouble(); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? s_random.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }

    public struct RaycastHit
    {
        internal Collider _collider;

        public Collider collider
        {
            get { return _collider; }
        }

        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>Every live collider on an active object whose sphere the swept sphere touches.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Vector3 p = c.transform.position + c.center;
                float along = Mathf.Clamp(Vector3.Dot(p - origin, dir), 0f, maxDistance);
                Vector3 closest = origin + dir * along;
                if (Vector3.Distance(p, closest) <= radius + c.radius)
                {
                    hits.Add(new RaycastHit { _collider = c, point = p, distance = along });
                }
            }
            return hits.ToArray();
        }
    }
}
