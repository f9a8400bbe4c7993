// Stand-in for the FrontOffice till program (a VB6 host): listens where FrontOfficeService
// connects and answers the instructions it is sent.
using System;

namespace FrontOfficeStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
