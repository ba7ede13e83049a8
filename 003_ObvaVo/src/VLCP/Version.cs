/*
 * Declares an empty public class that holds no state and no behavior.
 */
using System;

namespace ObvaVo.VLCP
{
    public class Version
    {
    }
}
