/*
 * Exposes 8-bit source and target images, each as a current value and an observable stream, and
 * accepts new images through two Write overloads.
 */
using Cores.Models;
using Hardware.Cameras;
using System;

namespace Application.Share.Processes
{
    public interface ICameraProcessModel
    {
        UnmanagedArray2D<byte> SourcePhoto { get; }

        IObservable<UnmanagedArray2D<byte>> SourceObservable { get; }

        UnmanagedArray2D<byte> TargetPhoto { get; }

        IObservable<UnmanagedArray2D<byte>> TargetObservable { get; }

        void Write(UnmanagedArray2D<byte> photo);

        void Write(Mono8Photo image);
    }
}
