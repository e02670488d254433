/*
 * Declares handler signatures for parsed and raw dog-fight data events.
 */
namespace Pixel.Server.Clients.DogFight
{
    public delegate void DogFightDataEventHandler(DogFightDataEventArgs e);
    public delegate void DogFightRawDataEventHandler(DogFightRawDataEventArgs e);
}
