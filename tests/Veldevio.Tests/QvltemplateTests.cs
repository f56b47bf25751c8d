using System;
using Xunit;

namespace Veldevio.Tests
{
    public class QvltemplateTests
    {
        private static System.Data.DataTable Template(Ldcommon.ldclasslibrary toSession, int tnUserdefined)
        {
            using (clientdetail loClientdetail = new clientdetail())
            {
                return loClientdetail.getQvltemplate(toSession, 1, "", tnUserdefined, "Client", 0, DateTime.Today, DateTime.Today, 0, "", "", 0);
            }
        }

        [Fact]
        public void UserDefinedNumberOutOfRangeAndClosedConnectionAreRefused()
        {
            Ldcommon.ldclasslibrary loSession = Db.Session();
            Assert.Null(Template(loSession, 0));
            Assert.Equal("Specify value between 1 and 30 for Qvl User defined field number.", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);

            loSession = Db.Session();
            loSession.gcConn.Close();
            Assert.Null(Template(loSession, 5));
            Assert.StartsWith("Unable to process at this point. Connect Services could not be established.", loSession.gcErrormessage);
        }
    }
}
