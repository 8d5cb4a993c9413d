/*
 * Value type holding a cage's cell list, operator, value and top-left index.
 */
using System;
using System.Collections.Generic;

namespace SudokuGenerator.Logic
{
    public struct Cage
    {
        public List<Int32> cage;
        public CageOperator cageOperator;
        public Int32 cageValue;
        public Int32 cageTopLeft;
    }
}
