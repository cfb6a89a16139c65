/* A stand-in for HECMethodsPool.dll, the native Windows library that PINConverter calls to turn a PIN into the PIN block
 * (PAC) sent to the card hosts; the library and its keys cannot be had here. HECMETHODComputeHECPAC takes the 4 ASCII digits
 * of the PIN and writes 16 hex characters and a NUL into the 17 bytes of the PAC: the PIN block of ISO 9564 format 2 in
 * clear ("2", the PIN length, the PIN, filled with F), so a host stand-in can read the PIN back. It answers 0 (done), or 1
 * for a PIN that is not 4 digits. Built by stubs/MPPA.Stubs.csproj into libHECMethodsPool.so, which Mono loads for
 * [DllImport("HECMethodsPool.dll")]. */
#include <string.h>

int HECMETHODComputeHECPAC(const unsigned char *pin, char *pac)
{
    int i;
    for (i = 0; i < 4; i++)
    {
        if (pin[i] < '0' || pin[i] > '9')
        {
            return 1;
        }
    }
    memset(pac, 'F', 16);
    pac[0] = '2';
    pac[1] = '4';
    memcpy(pac + 2, pin, 4);
    pac[16] = '\0';
    return 0;
}
