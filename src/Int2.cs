/*
 * Integer 2D grid coordinate with value equality, arithmetic, distance, random placement near a
 * point, and conversion to Unity vectors. Float input is either rounded to the nearest integer or
 * floored. Conversions back to vectors add 0.5 to land on the cell centre, and the XZ forms map
 * the grid's y to world z. The nested comparer and the overridden Equals and GetHashCode share one
 * rule, matching x and y, so cells can key dictionaries and sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct Int2
{
    public static readonly Int2 one;
    public static readonly Int2 zero;
    public int x;
    public int y;
    /// <summary>
    /// Shared generator used by the min/max overload of GetRandomPosOnRange, created once in the
    /// static constructor.
    /// </summary>
    private static System.Random RndObj;
    /// <summary>
    /// Truncates the Euclidean distance toward zero: (0,0) to (3,4) gives 5, but (0,0) to (1,1)
    /// gives 1 since the square root of 2 is about 1.41.
    /// </summary>
    public static int Distance(Int2 v1, Int2 v2)
    {
        return (int)Math.Sqrt(Math.Pow(v1.x - v2.x, 2) + Math.Pow(v1.y - v2.y, 2));
    }

    static Int2()
    {
        one = new Int2(1, 1);
        zero = new Int2(0, 0);
        RndObj = new System.Random();
    }

    public Int2(int a, int b)
    {
        this.x = a;
        this.y = b;
    }

    /// <summary>
    /// Rounds with Mathf.RoundToInt, which sends exact halves to the even integer, so 2.5 becomes 2
    /// and 3.5 becomes 4.
    /// </summary>
    public Int2(float a, float b)
    {
        this.x = 0;
        this.y = 0;
        this.initializeWithFloat(a, b);
    }

    /// <summary>
    /// With specialRound set it floors instead, so -0.5 becomes -1 and 1.9 becomes 1.
    /// </summary>
    public Int2(float a, float b, bool specialRound)
    {
        this.x = 0;
        this.y = 0;
        if (!specialRound)
        {
            this.initializeWithFloat(a, b);
        }
        else
        {
            this.x = (int)Math.Floor((double)a);
            this.y = (int)Math.Floor((double)b);
        }
    }

    public Int2(Int2 other)
    {
        this.x = other.x;
        this.y = other.y;
    }

    public bool Equals(Int2 a, Int2 b)
    {
        return a.x == b.x && a.y == b.y;
    }


    public override bool Equals(object obj)
    {
        Int2 tmp = (Int2)obj;
        return this.x == tmp.x && this.y == tmp.y;
    }

    public bool Equals(Int2 other)
    {
        return this.x == other.x && this.y == other.y;
    }

    /// <summary>
    /// Random.Next excludes its upper bound, so each coordinate falls in centre-range to
    /// centre+range-1. For centre (10,5) and range 3, x is 7..12 and y is 2..7. This overload
    /// builds its own Random rather than using RndObj.
    /// </summary>
    public static Int2 GetRandomPosOnRange(Int2 centerPos, int range)
    {
        var rand = new System.Random();
        int x = rand.Next(centerPos.x - range, centerPos.x + range);
        int y = rand.Next(centerPos.y - range, centerPos.y + range);
        return new Int2(x, y);
    }

    /// <summary>
    /// Picks a magnitude in minRange..maxRange-1 for each axis and flips its sign with a coin toss.
    /// For centre x 0, min 2 and max 5, x is one of -4..-2 or 2..4, so an axis offset smaller than
    /// minRange never comes out.
    /// </summary>
    public static Int2 GetRandomPosOnRange(Int2 centerPos, int minRange, int maxRange)
    {
        int x = RndObj.Next(minRange, maxRange);
        x = centerPos.x + x * (RndObj.Next(0, 2) != 0 ? -1 : 1);

        int y = RndObj.Next(minRange, maxRange);
        y = centerPos.y + y * (RndObj.Next(0, 2) != 0 ? -1 : 1);
        return new Int2(x, y);
    }    

    /// <summary>
    /// Skips the square root, so the result stays exact for comparing distances: (1,1) to (4,5)
    /// gives 9+16=25.
    /// </summary>
    public int GetDistanceSquared(Int2 other)
    {
        int num = this.x - other.x;
        int num2 = this.y - other.y;
        return num * num + num2 * num2;
    }

    public override int GetHashCode()
    {
        return this.x.GetHashCode() ^ this.y.GetHashCode();
    }

    private void initializeWithFloat(float a, float b)
    {
        this.x = Mathf.RoundToInt(a);
        this.y = Mathf.RoundToInt(b);
    }

    /// <summary>
    /// The result comes from Equals(Int2), which compares x and y.
    /// </summary>
    public static bool operator ==(Int2 a, Int2 b)
    {
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }
        return a.Equals(b);
    }

    public static bool operator !=(Int2 a, Int2 b)
    {
        return !(a == b);
    }

    public static Int2 operator +(Int2 a, Int2 b)
    {
        return new Int2(a.x + b.x, a.y + b.y);
    }

    public static Int2 operator -(Int2 a, Int2 b)
    {
        return new Int2(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Changes this value and returns a copy of it, so later changes to the returned value don't
    /// affect this one.
    /// </summary>
    public Int2 Set(int x, int y)
    {
        this.x = x;
        this.y = y;
        return this;
    }

    public override string ToString()
    {
        return "(" + this.x + ", " + this.y + ")";
    }

    /// <summary>
    /// Adds 0.5 to land on the cell centre, so (2,3) becomes (2.5,3.5).
    /// </summary>
    public Vector2 ToVector2()
    {
        float x = this.x + 0.5f;
        float y = this.y + 0.5f;
        return new Vector2(x, y);
    }

    public Vector3 ToVector3_XZ()
    {
        float x = this.x + 0.5f;
        float z = this.y + 0.5f;
        return new Vector3(x, 0, z);
    }

    /// <summary>
    /// float.Epsilon is the smallest positive float, so it only changes a zero coordinate; any
    /// nonzero integer plus it rounds back to that integer.
    /// </summary>
    public Vector3 ToVector3_XZ_Exact()
    {
        float x = this.x + float.Epsilon;
        float z = this.y + float.Epsilon;
        return new Vector3(x, 0, z);
    }

    /// <summary>
    /// Uses the same equality and hash rule as the struct's own overrides, for collections given an
    /// explicit comparer.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<Int2>
    {
        public EqualityComparer()
        {
        }

        public bool Equals(Int2 a, Int2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(Int2 obj)
        {
            return obj.x.GetHashCode() ^ obj.y.GetHashCode();
        }
    }
}
