/*
 * Exposes 8-bit source and target images, each as current value and observable stream, with no
 * write method.
 */
using Cores.Models;
using System;

namespace Application.Share.Processes
{
    public interface IPhotoMachineProcessModel
    {
        IObservable<UnmanagedArray2D<byte>> SourceObservable { get; }

        UnmanagedArray2D<byte> SourcePhoto { get; }

        IObservable<UnmanagedArray2D<byte>> TargetObservable { get; }

        UnmanagedArray2D<byte> TargetPhoto { get; }
    }
}
