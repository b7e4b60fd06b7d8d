/*
 * Declares an RC663 subclass that adds no members of its own.
 */
namespace HF_RFID_Device
{
    class ISO14443B:RC663
    {
    }
}
