/*
 * Contract for objects with an integer range that can be read, set or scaled.
 */
using Godot;
using System;

interface IRangeable
{
    int Range {
        get; set;
    }
    void MultiplyRange(int factor);
    int GetRange();
    }
