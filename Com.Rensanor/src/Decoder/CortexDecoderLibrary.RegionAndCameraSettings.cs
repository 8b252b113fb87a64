/*
 * Forwards region-of-interest, autofocus, zoom, camera-type, callback, mode and data-formatting
 * settings from managed code to the Java CortexDecoderLibrary object over JNI. It also routes the
 * same Java methods back into managed overrides. Each managed wrapper caches its JNI method ID in
 * a static field on first use. It then packs its arguments into a stack-allocated JValue buffer
 * and calls through Handle. That call is virtual when the object is exactly this type, and
 * nonvirtual against ThresholdClass for a managed subclass. Each Get...Handler method named in a
 * RegisterAttribute lazily builds and caches a delegate to a static n_ method, which finds the
 * managed peer for the Java object and calls the virtual wrapper so that an override receives the
 * call.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Decoder
{

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']"
	public partial class CortexDecoderLibrary : global::Java.Lang.Object {
		/// <summary>
		/// Cached JNI method ID for regionOfInterestHeight(int). Zero means not yet resolved, and
		/// the first call of RegionOfInterestHeight fills it in. JNI method IDs stay valid while
		/// the class stays loaded, so the virtual path looks this ID up only once.
		/// </summary>
		static IntPtr id_regionOfInterestHeight_I;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='regionOfInterestHeight' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("regionOfInterestHeight", "(I)V", "GetRegionOfInterestHeight_IHandler")]
		public virtual unsafe void RegionOfInterestHeight (int p0)
		{
			// Lazy lookup against class_ref with the signature (I)V: one int argument and a void
			// result. Two threads making the first call together can both do the lookup, and each
			// stores the same ID.
			if (id_regionOfInterestHeight_I == IntPtr.Zero)
				id_regionOfInterestHeight_I = JNIEnv.GetMethodID (class_ref, "regionOfInterestHeight", "(I)V");
			// The argument buffer lives on the stack for this call only, so nothing is allocated
			// on the heap or pinned. Its length of 1 must match the parameter count in the
			// signature, because JNI reads as many slots as the signature declares.
			JValue* __args = stackalloc JValue [1];
			// An int such as 120 is stored in the slot unchanged. No range or sign check is made
			// on the managed side, so any validation is up to the Java method.
			__args [0] = new JValue (p0);

			// A runtime type equal to ThresholdType means this object is exactly the bound class,
			// so an ordinary virtual JNI call is right. For a managed subclass, the Java object's
			// own method would route back into the managed override. Calling nonvirtually on
			// ThresholdClass instead runs the Java base implementation, which is what a base call
			// from an override needs, and avoids endless recursion. Note that this branch looks up
			// the method ID on every call rather than caching it.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_regionOfInterestHeight_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "regionOfInterestHeight", "(I)V"), __args);
		}

		/// <summary>
		/// Delegate factory named by the RegisterAttribute on RegionOfInterestLeft. The runtime
		/// uses it when a managed subclass overrides the method and Java has to call into managed
		/// code. The delegate is built once and held in cb_regionOfInterestLeft_I; the static field
		/// keeps it reachable for as long as Java may call it.
		/// </summary>
		static Delegate GetRegionOfInterestLeft_IHandler ()
		{
			// _JniMarshal_PPI_V fixes the native shape as JNI environment pointer, object pointer
			// and int, with a void result. This shape must agree with n_RegionOfInterestLeft_I and
			// with the (I)V signature.
			if (cb_regionOfInterestLeft_I == null)
				cb_regionOfInterestLeft_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_RegionOfInterestLeft_I);
			return cb_regionOfInterestLeft_I;
		}

		/// <summary>
		/// Entry point Java calls for regionOfInterestLeft(int) on a managed subclass. jnienv and
		/// native__this are the JNI environment and the Java object, and p0 already arrives as a C#
		/// int.
		/// </summary>
		static void n_RegionOfInterestLeft_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			// DoNotTransfer leaves ownership of native__this with the JNI caller. GetObject finds
			// or creates the managed peer without taking over or deleting that reference.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// This is a virtual call, so the subclass override runs. If that override calls base,
			// RegionOfInterestLeft takes its nonvirtual branch back into the Java implementation.
			__this.RegionOfInterestLeft (p0);
		}

		/// <summary>
		/// Lazily filled method ID for regionOfInterestLeft(int). It is shared by every instance
		/// because it is static and depends only on the class.
		/// </summary>
		static IntPtr id_regionOfInterestLeft_I;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='regionOfInterestLeft' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("regionOfInterestLeft", "(I)V", "GetRegionOfInterestLeft_IHandler")]
		public virtual unsafe void RegionOfInterestLeft (int p0)
		{
			if (id_regionOfInterestLeft_I == IntPtr.Zero)
				id_regionOfInterestLeft_I = JNIEnv.GetMethodID (class_ref, "regionOfInterestLeft", "(I)V");
			JValue* __args = stackalloc JValue [1];
			// RegionOfInterestLeft(10), for example, puts 10 in slot 0, and the Java method
			// receives 10.
			__args [0] = new JValue (p0);

			// Same dispatch rule as the other wrappers: virtual for the exact type, and nonvirtual
			// on ThresholdClass when a managed subclass is calling its base.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_regionOfInterestLeft_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "regionOfInterestLeft", "(I)V"), __args);
		}

		/// <summary>
		/// Handler factory for regionOfInterestTop(int), created lazily and cached in
		/// cb_regionOfInterestTop_I.
		/// </summary>
		static Delegate GetRegionOfInterestTop_IHandler ()
		{
			if (cb_regionOfInterestTop_I == null)
				cb_regionOfInterestTop_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_RegionOfInterestTop_I);
			return cb_regionOfInterestTop_I;
		}

		/// <summary>
		/// Called from Java with the raw object pointer; it forwards the int to the virtual managed
		/// method.
		/// </summary>
		static void n_RegionOfInterestTop_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RegionOfInterestTop (p0);
		}

		/// <summary>
		/// Method ID cache for regionOfInterestTop(int); zero until the first call.
		/// </summary>
		static IntPtr id_regionOfInterestTop_I;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='regionOfInterestTop' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("regionOfInterestTop", "(I)V", "GetRegionOfInterestTop_IHandler")]
		public virtual unsafe void RegionOfInterestTop (int p0)
		{
			// The signature (I)V must match the Java declaration exactly. If the lookup does not
			// yield an ID, the field stays zero, and the next call tries again.
			if (id_regionOfInterestTop_I == IntPtr.Zero)
				id_regionOfInterestTop_I = JNIEnv.GetMethodID (class_ref, "regionOfInterestTop", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			// The cached ID is used only on the virtual branch. The nonvirtual branch resolves the
			// method against ThresholdClass every time.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_regionOfInterestTop_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "regionOfInterestTop", "(I)V"), __args);
		}

		/// <summary>
		/// Handler factory for regionOfInterestWidth(int). Its name must match the third
		/// RegisterAttribute argument on RegionOfInterestWidth, or the runtime cannot find it.
		/// </summary>
		static Delegate GetRegionOfInterestWidth_IHandler ()
		{
			if (cb_regionOfInterestWidth_I == null)
				cb_regionOfInterestWidth_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_RegionOfInterestWidth_I);
			return cb_regionOfInterestWidth_I;
		}

		/// <summary>
		/// Converts the JNI call into a managed virtual call on the peer of native__this.
		/// </summary>
		static void n_RegionOfInterestWidth_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RegionOfInterestWidth (p0);
		}

		/// <summary>
		/// Method ID cache for regionOfInterestWidth(int).
		/// </summary>
		static IntPtr id_regionOfInterestWidth_I;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='regionOfInterestWidth' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("regionOfInterestWidth", "(I)V", "GetRegionOfInterestWidth_IHandler")]
		public virtual unsafe void RegionOfInterestWidth (int p0)
		{
			if (id_regionOfInterestWidth_I == IntPtr.Zero)
				id_regionOfInterestWidth_I = JNIEnv.GetMethodID (class_ref, "regionOfInterestWidth", "(I)V");
			JValue* __args = stackalloc JValue [1];
			// The width value is passed unchanged. A value of zero or a negative number is not
			// rejected here.
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_regionOfInterestWidth_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "regionOfInterestWidth", "(I)V"), __args);
		}

		/// <summary>
		/// Handler for the one-argument setAutoFocusAndInterval(boolean) overload. It uses the PPZ
		/// marshal shape, in which the boolean arrives as a C# bool.
		/// </summary>
		static Delegate GetSetAutoFocusAndInterval_ZHandler ()
		{
			if (cb_setAutoFocusAndInterval_Z == null)
				cb_setAutoFocusAndInterval_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetAutoFocusAndInterval_Z);
			return cb_setAutoFocusAndInterval_Z;
		}

		/// <summary>
		/// Forwards the boolean to the matching managed overload, SetAutoFocusAndInterval(bool).
		/// </summary>
		static void n_SetAutoFocusAndInterval_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAutoFocusAndInterval (p0);
		}

		/// <summary>
		/// ID for the (Z)V overload. It is kept apart from id_setAutoFocusAndInterval_ZI because
		/// JNI tells overloads apart only by signature.
		/// </summary>
		static IntPtr id_setAutoFocusAndInterval_Z;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setAutoFocusAndInterval' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.RegisterAttribute ("setAutoFocusAndInterval", "(Z)V", "GetSetAutoFocusAndInterval_ZHandler")]
		public virtual unsafe void SetAutoFocusAndInterval (bool p0)
		{
			if (id_setAutoFocusAndInterval_Z == IntPtr.Zero)
				id_setAutoFocusAndInterval_Z = JNIEnv.GetMethodID (class_ref, "setAutoFocusAndInterval", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			// JValue(bool) stores the value as a JNI boolean, which matches the Z in (Z)V.
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAutoFocusAndInterval_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAutoFocusAndInterval", "(Z)V"), __args);
		}

		/// <summary>
		/// Handler for the (ZI)V overload of setAutoFocusAndInterval, with its own delegate cache.
		/// Sharing the cache with the (Z)V overload would bind the wrong native shape.
		/// </summary>
		static Delegate GetSetAutoFocusAndInterval_ZIHandler ()
		{
			if (cb_setAutoFocusAndInterval_ZI == null)
				cb_setAutoFocusAndInterval_ZI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZI_V) n_SetAutoFocusAndInterval_ZI);
			return cb_setAutoFocusAndInterval_ZI;
		}

		/// <summary>
		/// Receives both Java arguments in declaration order and passes them to the two-argument
		/// managed overload.
		/// </summary>
		static void n_SetAutoFocusAndInterval_ZI (IntPtr jnienv, IntPtr native__this, bool p0, int p1)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAutoFocusAndInterval (p0, p1);
		}

		/// <summary>
		/// Method ID for setAutoFocusAndInterval(boolean, int).
		/// </summary>
		static IntPtr id_setAutoFocusAndInterval_ZI;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setAutoFocusAndInterval' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("setAutoFocusAndInterval", "(ZI)V", "GetSetAutoFocusAndInterval_ZIHandler")]
		public virtual unsafe void SetAutoFocusAndInterval (bool p0, int p1)
		{
			if (id_setAutoFocusAndInterval_ZI == IntPtr.Zero)
				id_setAutoFocusAndInterval_ZI = JNIEnv.GetMethodID (class_ref, "setAutoFocusAndInterval", "(ZI)V");
			// Two slots, because the signature (ZI)V declares two parameters.
			JValue* __args = stackalloc JValue [2];
			// Slot 0 holds the boolean and slot 1 the int. SetAutoFocusAndInterval(true, 500)
			// stores JValue(true) and then JValue(500), so Java receives (true, 500). Swapping the
			// slots would make Java misread both values.
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAutoFocusAndInterval_ZI, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAutoFocusAndInterval", "(ZI)V"), __args);
		}

		/// <summary>
		/// Handler for setAutoFocusResetByCount(boolean). It mirrors the autofocus-interval pair,
		/// with one overload per JNI signature.
		/// </summary>
		static Delegate GetSetAutoFocusResetByCount_ZHandler ()
		{
			if (cb_setAutoFocusResetByCount_Z == null)
				cb_setAutoFocusResetByCount_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetAutoFocusResetByCount_Z);
			return cb_setAutoFocusResetByCount_Z;
		}

		/// <summary>
		/// Forwards the boolean from Java to the managed overload with the same shape.
		/// </summary>
		static void n_SetAutoFocusResetByCount_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAutoFocusResetByCount (p0);
		}

		/// <summary>
		/// Method ID for the (Z)V overload of setAutoFocusResetByCount.
		/// </summary>
		static IntPtr id_setAutoFocusResetByCount_Z;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setAutoFocusResetByCount' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.RegisterAttribute ("setAutoFocusResetByCount", "(Z)V", "GetSetAutoFocusResetByCount_ZHandler")]
		public virtual unsafe void SetAutoFocusResetByCount (bool p0)
		{
			if (id_setAutoFocusResetByCount_Z == IntPtr.Zero)
				id_setAutoFocusResetByCount_Z = JNIEnv.GetMethodID (class_ref, "setAutoFocusResetByCount", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAutoFocusResetByCount_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAutoFocusResetByCount", "(Z)V"), __args);
		}

		/// <summary>
		/// Handler for the (ZI)V overload of setAutoFocusResetByCount, cached in its own cb_ field.
		/// </summary>
		static Delegate GetSetAutoFocusResetByCount_ZIHandler ()
		{
			if (cb_setAutoFocusResetByCount_ZI == null)
				cb_setAutoFocusResetByCount_ZI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZI_V) n_SetAutoFocusResetByCount_ZI);
			return cb_setAutoFocusResetByCount_ZI;
		}

		/// <summary>
		/// Passes both arguments through, in order, to SetAutoFocusResetByCount(bool, int).
		/// </summary>
		static void n_SetAutoFocusResetByCount_ZI (IntPtr jnienv, IntPtr native__this, bool p0, int p1)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAutoFocusResetByCount (p0, p1);
		}

		/// <summary>
		/// Method ID for setAutoFocusResetByCount(boolean, int).
		/// </summary>
		static IntPtr id_setAutoFocusResetByCount_ZI;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setAutoFocusResetByCount' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("setAutoFocusResetByCount", "(ZI)V", "GetSetAutoFocusResetByCount_ZIHandler")]
		public virtual unsafe void SetAutoFocusResetByCount (bool p0, int p1)
		{
			if (id_setAutoFocusResetByCount_ZI == IntPtr.Zero)
				id_setAutoFocusResetByCount_ZI = JNIEnv.GetMethodID (class_ref, "setAutoFocusResetByCount", "(ZI)V");
			JValue* __args = stackalloc JValue [2];
			// As with the other two-argument wrappers, the boolean goes in slot 0 and the int in
			// slot 1, matching (ZI)V.
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAutoFocusResetByCount_ZI, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAutoFocusResetByCount", "(ZI)V"), __args);
		}

		/// <summary>
		/// Handler for setCallback, which takes an object argument. _JniMarshal_PPL_V marks that
		/// argument as a JNI reference rather than a primitive.
		/// </summary>
		static Delegate GetSetCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_Handler ()
		{
			if (cb_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_ == null)
				cb_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_);
			return cb_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_;
		}

		/// <summary>
		/// Here both the target object and the callback argument arrive as raw JNI references.
		/// </summary>
		static void n_SetCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The callback reference is wrapped as the managed ICortexDecoderLibraryCallback type.
			// DoNotTransfer leaves the reference owned by the Java caller.
			global::Com.Rensanor.Decoder.ICortexDecoderLibraryCallback p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.ICortexDecoderLibraryCallback> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetCallback (p0);
		}

		/// <summary>
		/// Method ID for setCallback, keyed by the full class descriptor of the callback type.
		/// </summary>
		static IntPtr id_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setCallback' and count(parameter)=1 and parameter[1][@type='com.rensanor.decoder.CortexDecoderLibraryCallback']]"
		[global::Android.Runtime.RegisterAttribute ("setCallback", "(Lcom/rensanor/decoder/CortexDecoderLibraryCallback;)V", "GetSetCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_Handler")]
		public virtual unsafe void SetCallback (global::Com.Rensanor.Decoder.ICortexDecoderLibraryCallback p0)
		{
			if (id_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_ == IntPtr.Zero)
				id_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_ = JNIEnv.GetMethodID (class_ref, "setCallback", "(Lcom/rensanor/decoder/CortexDecoderLibraryCallback;)V");
			JValue* __args = stackalloc JValue [1];
			// For an object argument, the slot carries the Java handle of p0 rather than a copy of
			// its data.
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCallback", "(Lcom/rensanor/decoder/CortexDecoderLibraryCallback;)V"), __args);
			// Keeps the managed callback object reachable until the JNI call has returned. Without
			// it, the GC could collect p0 once its handle had been read into __args, and the Java
			// reference could be released while Java is still using it.
			System.GC.KeepAlive (p0);
		}

		/// <summary>
		/// Handler for setCameraType. Its marshal type _JniMarshal_PPL_Z returns a bool, unlike the
		/// void handlers around it.
		/// </summary>
		static Delegate GetSetCameraType_Lcom_rensanor_camera_CameraType_Handler ()
		{
			if (cb_setCameraType_Lcom_rensanor_camera_CameraType_ == null)
				cb_setCameraType_Lcom_rensanor_camera_CameraType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_SetCameraType_Lcom_rensanor_camera_CameraType_);
			return cb_setCameraType_Lcom_rensanor_camera_CameraType_;
		}

		static bool n_SetCameraType_Lcom_rensanor_camera_CameraType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the CameraType reference without taking ownership of it.
			global::Com.Rensanor.Camera.CameraType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Camera.CameraType> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The managed result is handed back to Java as the JNI boolean return of
			// "(Lcom/rensanor/camera/CameraType;)Z".
			bool __ret = __this.SetCameraType (p0);
			return __ret;
		}

		/// <summary>
		/// Method ID for setCameraType, whose signature ends in Z for a boolean return.
		/// </summary>
		static IntPtr id_setCameraType_Lcom_rensanor_camera_CameraType_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setCameraType' and count(parameter)=1 and parameter[1][@type='com.rensanor.camera.CameraType']]"
		[global::Android.Runtime.RegisterAttribute ("setCameraType", "(Lcom/rensanor/camera/CameraType;)Z", "GetSetCameraType_Lcom_rensanor_camera_CameraType_Handler")]
		public virtual unsafe bool SetCameraType (global::Com.Rensanor.Camera.CameraType p0)
		{
			if (id_setCameraType_Lcom_rensanor_camera_CameraType_ == IntPtr.Zero)
				id_setCameraType_Lcom_rensanor_camera_CameraType_ = JNIEnv.GetMethodID (class_ref, "setCameraType", "(Lcom/rensanor/camera/CameraType;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			// Declared before the branch so that both the virtual and the nonvirtual call can
			// assign the Java boolean result to it.
			bool __rm;
			// Uses the Boolean call variants because the method returns a value. A Void variant
			// here would lose the result.
			if (GetType () == ThresholdType)
				__rm = JNIEnv.CallBooleanMethod  (Handle, id_setCameraType_Lcom_rensanor_camera_CameraType_, __args);
			else
				__rm = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCameraType", "(Lcom/rensanor/camera/CameraType;)Z"), __args);
			// Placed after the call and before the return, so p0 stays reachable for the whole JNI
			// call.
			System.GC.KeepAlive (p0);
			return __rm;
		}

		/// <summary>
		/// Handler for setCameraZoom(boolean, float); the PPZF shape carries a bool followed by a
		/// float.
		/// </summary>
		static Delegate GetSetCameraZoom_ZFHandler ()
		{
			if (cb_setCameraZoom_ZF == null)
				cb_setCameraZoom_ZF = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZF_V) n_SetCameraZoom_ZF);
			return cb_setCameraZoom_ZF;
		}

		/// <summary>
		/// Forwards both zoom arguments to the virtual managed method.
		/// </summary>
		static void n_SetCameraZoom_ZF (IntPtr jnienv, IntPtr native__this, bool p0, float p1)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetCameraZoom (p0, p1);
		}

		/// <summary>
		/// Method ID for setCameraZoom(boolean, float).
		/// </summary>
		static IntPtr id_setCameraZoom_ZF;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setCameraZoom' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='float']]"
		[global::Android.Runtime.RegisterAttribute ("setCameraZoom", "(ZF)V", "GetSetCameraZoom_ZFHandler")]
		public virtual unsafe void SetCameraZoom (bool p0, float p1)
		{
			if (id_setCameraZoom_ZF == IntPtr.Zero)
				id_setCameraZoom_ZF = JNIEnv.GetMethodID (class_ref, "setCameraZoom", "(ZF)V");
			JValue* __args = stackalloc JValue [2];
			// SetCameraZoom(true, 2.5f) stores JValue(true) in slot 0 and JValue(2.5f) in slot 1.
			// The float stays single precision, matching the F in (ZF)V.
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setCameraZoom_ZF, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCameraZoom", "(ZF)V"), __args);
		}

		/// <summary>
		/// Handler for setCustomMode, whose argument type is the nested class CD_CustomMode.
		/// </summary>
		static Delegate GetSetCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_Handler ()
		{
			if (cb_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_ == null)
				cb_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_);
			return cb_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_;
		}

		static void n_SetCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The nested mode object is wrapped through its own managed binding type.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetCustomMode (p0);
		}

		/// <summary>
		/// Method ID for setCustomMode.
		/// </summary>
		static IntPtr id_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setCustomMode' and count(parameter)=1 and parameter[1][@type='com.rensanor.decoder.CortexDecoderLibrary.CD_CustomMode']]"
		[global::Android.Runtime.RegisterAttribute ("setCustomMode", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;)V", "GetSetCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_Handler")]
		public virtual unsafe void SetCustomMode (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode p0)
		{
			// The descriptor uses $ for the nested class CortexDecoderLibrary$CD_CustomMode.
			// Writing a dot there would name a different class, and the method would not be found.
			if (id_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_ == IntPtr.Zero)
				id_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_ = JNIEnv.GetMethodID (class_ref, "setCustomMode", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCustomMode", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;)V"), __args);
			// Holds the mode object alive across the JNI call, as the other object-taking wrappers
			// do.
			System.GC.KeepAlive (p0);
		}

		/// <summary>
		/// Handler for setCustomerUnique(int), with the same PPI shape as the region-of-interest
		/// handlers.
		/// </summary>
		static Delegate GetSetCustomerUnique_IHandler ()
		{
			if (cb_setCustomerUnique_I == null)
				cb_setCustomerUnique_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetCustomerUnique_I);
			return cb_setCustomerUnique_I;
		}

		/// <summary>
		/// Forwards the int from Java to the managed override path.
		/// </summary>
		static void n_SetCustomerUnique_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetCustomerUnique (p0);
		}

		/// <summary>
		/// Method ID for setCustomerUnique(int).
		/// </summary>
		static IntPtr id_setCustomerUnique_I;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setCustomerUnique' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.RegisterAttribute ("setCustomerUnique", "(I)V", "GetSetCustomerUnique_IHandler")]
		public virtual unsafe void SetCustomerUnique (int p0)
		{
			if (id_setCustomerUnique_I == IntPtr.Zero)
				id_setCustomerUnique_I = JNIEnv.GetMethodID (class_ref, "setCustomerUnique", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setCustomerUnique_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCustomerUnique", "(I)V"), __args);
		}

		/// <summary>
		/// Handler for setDPMProperty, whose argument is the nested CD_DPMType.
		/// </summary>
		static Delegate GetSetDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_Handler ()
		{
			if (cb_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_ == null)
				cb_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_);
			return cb_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_;
		}

		static void n_SetDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the DPM type reference as its managed binding type without taking ownership.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetDPMProperty (p0);
		}

		/// <summary>
		/// Method ID for setDPMProperty.
		/// </summary>
		static IntPtr id_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setDPMProperty' and count(parameter)=1 and parameter[1][@type='com.rensanor.decoder.CortexDecoderLibrary.CD_DPMType']]"
		[global::Android.Runtime.RegisterAttribute ("setDPMProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;)V", "GetSetDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_Handler")]
		public virtual unsafe void SetDPMProperty (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType p0)
		{
			// As with setCustomMode, the descriptor names the nested type using $.
			if (id_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_ == IntPtr.Zero)
				id_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_ = JNIEnv.GetMethodID (class_ref, "setDPMProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);

			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDPMProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;)V"), __args);
			// Keeps p0 alive until Java has finished with its handle.
			System.GC.KeepAlive (p0);
		}

		/// <summary>
		/// Handler for setDataFormatting(String).
		/// </summary>
		static Delegate GetSetDataFormatting_Ljava_lang_String_Handler ()
		{
			if (cb_setDataFormatting_Ljava_lang_String_ == null)
				cb_setDataFormatting_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDataFormatting_Ljava_lang_String_);
			return cb_setDataFormatting_Ljava_lang_String_;
		}

		static void n_SetDataFormatting_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java string is converted into a new managed string. Its JNI reference stays
			// owned by the caller because of DoNotTransfer.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetDataFormatting (p0);
		}

		/// <summary>
		/// Method ID for setDataFormatting(String).
		/// </summary>
		static IntPtr id_setDataFormatting_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setDataFormatting' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.RegisterAttribute ("setDataFormatting", "(Ljava/lang/String;)V", "GetSetDataFormatting_Ljava_lang_String_Handler")]
		public virtual unsafe void SetDataFormatting (string p0)
		{
			if (id_setDataFormatting_Ljava_lang_String_ == IntPtr.Zero)
				id_setDataFormatting_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setDataFormatting", "(Ljava/lang/String;)V");
			// NewString creates a Java copy of p0 as a new JNI local reference, which this method
			// owns and must delete.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// The try block covers the whole call, so the finally block runs even when the JNI
			// call throws.
			try {
				JValue* __args = stackalloc JValue [1];
				// The slot holds the local reference, not the managed string, so native_p0 must
				// stay undeleted until the call returns.
				__args [0] = new JValue (native_p0);

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setDataFormatting_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDataFormatting", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Deletes the local reference right away. JNI local reference tables are bounded,
				// and repeated calls from a long-running managed loop would otherwise let them
				// pile up until the frame ends.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Handler for setDataParsingProperty(CD_DataParsingType, String). _JniMarshal_PPLL_V
		/// describes two reference arguments after the environment and object pointers, and a void
		/// result.
		/// </summary>
		static Delegate GetSetDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_Handler ()
		{
			if (cb_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_ == null)
				cb_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_SetDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_);
			return cb_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_;
		}
	}
}
