/*
 * Static helpers over arrays of FTypeItem: deep copy, total byte size, and creation of an item for
 * a type code.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    public class FTypeItemFactory
    {
        public static FTypeItem[] clone_ftype_list(FTypeItem[] arr)
        {
            FTypeItem[] itemArray = new FTypeItem[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                // CopyOf gives an independent copy of each element; a null element throws here.
                itemArray[i] = (FTypeItem) arr[i].CopyOf();
            }
            return itemArray;
        }

        public static long get_ftype_list_size(FTypeItem[] arr)
        {
            long num = 0L;
            for (int i = 0; i < arr.Length; i++)
            {
                // Adding the uint sizes into a long keeps the total from wrapping at 32 bits.
                num += arr[i].size;
            }
            return num;
        }

        public static FTypeItem query_ftype_obj(FTypeItem.FTYPE ftype)
        {
            // Every code, INTERNAL_ASIS or any other, yields a new ftype_ASIS.
            switch (ftype)
            {
                case FTypeItem.FTYPE.INTERNAL_ASIS:
                    return new ftype_ASIS();
            }
            return new ftype_ASIS();
        }
    }
}
