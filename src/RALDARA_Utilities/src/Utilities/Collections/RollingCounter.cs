using System;
using System.Collections.Generic;

namespace RALDARA.Utilities.Collections {
//-----------------------------------------------------------------------------
// Name:    public class RollingCounter
// Purpose: Provides a rolling average and a rolling median computation.
//          the rolling count is indicated by the constructor of the object.
//          New values are added to the end until the count is reached, then
//          the oldest value is removed to make room for the newest
//-----------------------------------------------------------------------------
    public class RollingCounter
    {
        List<double> _values;
        int _max_size;
        bool _recompute_required_average;
        bool _recompute_required_median;

        double _cached_average;
        double _cached_median;
//-----------------------------------------------------------------------------
// Name:    public RollingCounter
// Purpose: Constructor that builds this object with an empty list to receive
//          future values.
//          New values are added to the end until the count is reached, then
//          the oldest value is removed to make room for the newest
//-----------------------------------------------------------------------------
        public RollingCounter( int size )
        {
            // A negative size throws here, because the list capacity cannot be negative.
            _values = new List<double>(size);
            _max_size = size;

            _recompute_required_average = true;
            _recompute_required_median = true;
        }
        
//-----------------------------------------------------------------------------
// Name:    public double Average
// Purpose: Property to compute the current rolling average of the stored values.
//-----------------------------------------------------------------------------
        public double Average 
        {
            get
            {
                // The value is computed lazily and only recomputed after the values change.
                if (_recompute_required_average) ComputeAverage();
                return _cached_average; 
            }
        }

//-----------------------------------------------------------------------------
// Name:    public double Median
// Purpose: Property to compute the Median of the stored values.
//-----------------------------------------------------------------------------
        public double Median 
        {
            get 
            {
                if (_recompute_required_median) ComputeMedian();
                return _cached_median;
            }
        }

//-----------------------------------------------------------------------------
// Name:    public operator +(RollingCounter , double )
// Purpose: Operator to add a value to this object's list.  New values are added 
//          to the end until the count is reached, then the oldest value is 
//          removed to make room for the newest
//-----------------------------------------------------------------------------
        public static RollingCounter operator +(RollingCounter lop, double rop) 
        {
            // The left operand is changed in place and returned, so `c += x` alters the same
            // object every other reference sees.
            lop.AddValue(rop);
            return lop;
        }

//-----------------------------------------------------------------------------
// Name:    public void AddValue( double val ) 
// Purpose: Adds a value to this object's list.  New values are added 
//          to the end until the count is reached, then the oldest value is 
//          removed to make room for the newest
//-----------------------------------------------------------------------------
        public void AddValue( double val ) 
        {
            // Eviction happens before the add, so the list never holds more than the given size.
            // Removing index 0 shifts every remaining element down. With a size of 0 the list is
            // empty and this call throws ArgumentOutOfRangeException.
            if (_values.Count >= _max_size ) _values.RemoveAt(0);
            _values.Add(val);

            // Both caches are invalidated, so the next property read recomputes from the current
            // values.
            _recompute_required_average = true;
            _recompute_required_median = true;
        }

//-----------------------------------------------------------------------------
// Name:    public void Clear()
// Purpose: Removes the stored values from the list.
//-----------------------------------------------------------------------------
        public void Clear()
        {
            _values.Clear();

            _recompute_required_average = true;
            _recompute_required_median = true;
        }

//-----------------------------------------------------------------------------
// Name:    public double ComputeAverage()
// Purpose: Adds the values the averages each by dividing by the number of values in the list.
//-----------------------------------------------------------------------------
        public double ComputeAverage()
        {
            double sum = 0.0;
            for (int i = 0; i < _values.Count; i++ )
            {
                sum += _values[i];
            }
            // On an empty list this is a double division 0.0 / 0, which gives NaN rather than
            // throwing. That NaN stays cached until the next add or clear.
            _cached_average = sum / _values.Count;
            _recompute_required_average = false;
            return _cached_average;
        }


//-----------------------------------------------------------------------------
// Name:    double ComputeMedian()
// Purpose: Performs a simple array sort to compute the median.
//-----------------------------------------------------------------------------
        public double ComputeMedian()
        {
            double median = 0;
 
            // An empty list yields a median of 0, unlike Average, which yields NaN.
            if ( _values.Count > 0) {
                double[] tmpArray = _values.ToArray();
                // Sorting a copy keeps _values in arrival order, which eviction of the oldest
                // value depends on.
                Array.Sort(tmpArray);
                int mid = tmpArray.Length / 2;
                if ((tmpArray.Length % 2) == 0) // even number of positions of      
                {                               // stored elements, make an average.         
                    // With sorted values {1, 3, 5, 7}, mid is 2, so the median is (3 + 5) / 2 = 4.
                    median = (tmpArray[mid - 1] + tmpArray[mid]) / 2;   
                }
                else // Odd number of positions in list of      
                { // stored elements so get the middle one     
                    // With sorted values {1, 3, 5}, mid is 1, so the median is 3.
                    median = tmpArray[mid];          
                }
            }
            _cached_median = median;
            _recompute_required_median = false;

            return _cached_median;
        }
    }
}
