/*
 * One part of a partial class built on BllDisposable, declaring an empty parameterless
 * constructor.
 */
using BLL;

namespace Veldevio
{
	public partial class clientdetail : BllDisposable
	{

        public clientdetail()
        {
        }


    }
}
