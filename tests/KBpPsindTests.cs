using System;
using KBpPsindBD;
using Xunit;

namespace KBpPsindBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void ProgramLogin_AceptaCredencialesYRechazaClaveVacia()
        {
            using (var servidor = new ServidorPrueba())
            {
                var kbp = new KBpPsind();
                kbp.Set_Appserver("localhost", servidor.Puerto);
                object datosOut;
                string error;

                Assert.Equal(1, kbp.ProgramLogin(new object[] { "ana", "" }, out datosOut, out error));
                Assert.Equal("Usuario o clave no válidos", error);

                Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "secreto" }, out datosOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])datosOut);
            }
        }
    }
}
