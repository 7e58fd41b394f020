/*
 * Exposes a 16-bit camera image as current value and observable stream.
 */
using Cores.Models;
using System;

namespace Application.Share.Images
{
    public interface ICameraDisplayModel
    {
        UnmanagedArray2D<ushort> Photo { get; }

        IObservable<UnmanagedArray2D<ushort>> Observable { get; }
    }
}
