/*
 * Defines an attribute that carries one string, and a float min/max pair that the plugin uses for
 * creature spawn and drop settings.
 */
using System;
using JetBrains.Annotations;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using ItemManager;
using BepInEx.Logging;
using PieceManager;
using UnityEngine;
using CreatureManager;

namespace CreatureManager
{
    internal class InternalName : Attribute
    {
        public InternalName(string internalName)
        {
            this.internalName = internalName;
        }

        public readonly string internalName;
    }

    [PublicAPI]
    internal struct Range
    {
        /// <summary>
        /// No check orders the bounds, so min may exceed max; equal values, as in Range(1f, 1f),
        /// give a single-value range.
        /// </summary>
        public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float min;

        public float max;
    }
}
