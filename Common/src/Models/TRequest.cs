/*
 * Request subtype adding two string properties, OpeSrc and BusinessCode.
 */
using Application;
using Common.Helpers;
using Common.Services;
using System;

namespace Common.Models
{
    public class TRequest : Request
    {
        public String OpeSrc { get; set; }
        public String BusinessCode { get; set; }
    }
}
