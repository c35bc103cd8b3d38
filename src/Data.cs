/*
 * Empty common base class from which the top-level data record types derive.
 */
using UnityEngine;

namespace TalvoVia
{
    public class Data
    {

    }
}
