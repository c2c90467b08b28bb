/*
 * RapidTest's profiler for the Mono runtime (libmono-profiler-rapidtest.so, loaded with
 * --profile=rapidtest): records which methods of the code under test each test runs through.
 *
 * It stays dormant unless the add-in switched it on for the process (COR_ENABLE_PROFILING=1 and
 * COR_PROFILER={D5EFBEAC-DE2F-49BA-AE6A-DF6E7411E4BF}). From the moment a test method (one with a
 * Test, TestCase or TestMethod attribute) is entered until it leaves, normally or by an exception,
 * every method entered on that thread is recorded, except those of the framework's and the test
 * frameworks' own assemblies. After each test, RapidTest.Profiler.data in the add-in's working
 * directory ($HOME/.RapidTest, as the add-in's WorkingDir setting names it) is written anew with
 * every test of the process so far:
 *   <RapidTest><Test Assembly=".." Class=".." Method=".."><Method Class=".." Name=".." />...</Test></RapidTest>
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/profiler.h>
#include <mono/metadata/reflection.h>

#define PROFILER_GUID "{D5EFBEAC-DE2F-49BA-AE6A-DF6E7411E4BF}"
#define DATA_FILE_NAME "RapidTest.Profiler.data"

static const char *test_attributes[] = { "TestAttribute", "TestCaseAttribute", "TestMethodAttribute", NULL };
static const char *excluded_assemblies[] = { "mscorlib", "System", "Mono.", "Microsoft.", "netstandard", "nunit", "NUnit",
                                             "MSTest", "testhost", "RapidTest.TestRunner", "log4net", NULL };

typedef struct {
	char *class_name;
	char *method_name;
} MethodName;

typedef struct {
	char *assembly;
	char *class_name;
	char *method_name;
	MethodName *methods;
	int method_count;
	int method_capacity;
} TestRecord;

struct _MonoProfiler {
	pthread_mutex_t lock;
	MonoMethod **test_methods;
	int test_method_count;
	int test_method_capacity;
	TestRecord *tests;
	int test_count;
	int test_capacity;
	char data_file[4096];
};

/* What one thread is doing: the test it is in, and the methods entered since. */
typedef struct {
	MonoMethod *test;
	int depth;
	MonoMethod **entered;
	int entered_count;
	int entered_capacity;
} ThreadState;

static MonoProfiler profiler;
static __thread ThreadState thread_state;

static void *
grow (void *items, int *capacity, size_t item_size)
{
	*capacity = *capacity ? *capacity * 2 : 16;
	return realloc (items, *capacity * item_size);
}

static int
starts_with (const char *text, const char *prefix)
{
	return strncmp (text, prefix, strlen (prefix)) == 0;
}

static int
is_excluded_assembly (MonoClass *klass)
{
	const char *name = mono_image_get_name (mono_class_get_image (klass));
	int i;
	for (i = 0; excluded_assemblies [i]; i++)
		if (starts_with (name, excluded_assemblies [i]))
			return 1;
	return 0;
}

static int
has_test_attribute (MonoMethod *method)
{
	MonoCustomAttrInfo *attributes = mono_custom_attrs_from_method (method);
	int found = 0, i, j;
	if (!attributes)
		return 0;
	for (i = 0; i < attributes->num_attrs && !found; i++) {
		const char *name = mono_class_get_name (mono_method_get_class (attributes->attrs [i].ctor));
		for (j = 0; test_attributes [j]; j++)
			if (strcmp (name, test_attributes [j]) == 0)
				found = 1;
	}
	mono_custom_attrs_free (attributes);
	return found;
}

static int
is_test_method (MonoMethod *method)
{
	int found = 0, i;
	pthread_mutex_lock (&profiler.lock);
	for (i = 0; i < profiler.test_method_count && !found; i++)
		found = profiler.test_methods [i] == method;
	pthread_mutex_unlock (&profiler.lock);
	return found;
}

/* The class's full name as reflection writes it: Namespace.Outer+Inner. */
static char *
full_class_name (MonoClass *klass)
{
	MonoClass *nesting = mono_class_get_nesting_type (klass);
	const char *name = mono_class_get_name (klass);
	const char *name_space = mono_class_get_namespace (klass);
	char *prefix, *result;
	if (nesting) {
		prefix = full_class_name (nesting);
		result = malloc (strlen (prefix) + strlen (name) + 2);
		sprintf (result, "%s+%s", prefix, name);
		free (prefix);
	} else if (name_space && *name_space) {
		result = malloc (strlen (name_space) + strlen (name) + 2);
		sprintf (result, "%s.%s", name_space, name);
	} else {
		result = strdup (name);
	}
	return result;
}

static void
write_escaped (FILE *file, const char *text)
{
	for (; *text; text++) {
		switch (*text) {
		case '&': fputs ("&amp;", file); break;
		case '<': fputs ("&lt;", file); break;
		case '>': fputs ("&gt;", file); break;
		case '"': fputs ("&quot;", file); break;
		default: fputc (*text, file);
		}
	}
}

static void
write_data_file (void)
{
	char temp_file [4200];
	FILE *file;
	int i, j;
	snprintf (temp_file, sizeof (temp_file), "%s.%d", profiler.data_file, (int) getpid ());
	file = fopen (temp_file, "w");
	if (!file)
		return;
	fputs ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RapidTest>\n", file);
	for (i = 0; i < profiler.test_count; i++) {
		TestRecord *test = &profiler.tests [i];
		fputs ("  <Test Assembly=\"", file);
		write_escaped (file, test->assembly);
		fputs ("\" Class=\"", file);
		write_escaped (file, test->class_name);
		fputs ("\" Method=\"", file);
		write_escaped (file, test->method_name);
		fputs ("\">\n", file);
		for (j = 0; j < test->method_count; j++) {
			fputs ("    <Method Class=\"", file);
			write_escaped (file, test->methods [j].class_name);
			fputs ("\" Name=\"", file);
			write_escaped (file, test->methods [j].method_name);
			fputs ("\" />\n", file);
		}
		fputs ("  </Test>\n", file);
	}
	fputs ("</RapidTest>\n", file);
	fclose (file);
	rename (temp_file, profiler.data_file);
}

static TestRecord *
find_or_add_test (MonoMethod *method)
{
	MonoClass *klass = mono_method_get_class (method);
	const char *assembly = mono_image_get_filename (mono_class_get_image (klass));
	char *class_name = full_class_name (klass);
	const char *method_name = mono_method_get_name (method);
	TestRecord *test;
	int i;
	for (i = 0; i < profiler.test_count; i++) {
		test = &profiler.tests [i];
		if (!strcmp (test->assembly, assembly) && !strcmp (test->class_name, class_name) && !strcmp (test->method_name, method_name)) {
			free (class_name);
			return test;
		}
	}
	if (profiler.test_count == profiler.test_capacity)
		profiler.tests = grow (profiler.tests, &profiler.test_capacity, sizeof (TestRecord));
	test = &profiler.tests [profiler.test_count++];
	memset (test, 0, sizeof (TestRecord));
	test->assembly = strdup (assembly);
	test->class_name = class_name;
	test->method_name = strdup (method_name);
	return test;
}

static void
add_method (TestRecord *test, MonoMethod *method)
{
	char *class_name = full_class_name (mono_method_get_class (method));
	const char *method_name = mono_method_get_name (method);
	int i;
	for (i = 0; i < test->method_count; i++) {
		if (!strcmp (test->methods [i].class_name, class_name) && !strcmp (test->methods [i].method_name, method_name)) {
			free (class_name);
			return;
		}
	}
	if (test->method_count == test->method_capacity)
		test->methods = grow (test->methods, &test->method_capacity, sizeof (MethodName));
	test->methods [test->method_count].class_name = class_name;
	test->methods [test->method_count].method_name = strdup (method_name);
	test->method_count++;
}

static void
test_ended (ThreadState *state)
{
	TestRecord *test;
	int i;
	pthread_mutex_lock (&profiler.lock);
	test = find_or_add_test (state->test);
	for (i = 0; i < state->entered_count; i++)
		add_method (test, state->entered [i]);
	write_data_file ();
	pthread_mutex_unlock (&profiler.lock);
	state->test = NULL;
	state->entered_count = 0;
}

static MonoProfilerCallInstrumentationFlags
filter_method (MonoProfiler *prof, MonoMethod *method)
{
	if (is_excluded_assembly (mono_method_get_class (method)))
		return MONO_PROFILER_CALL_INSTRUMENTATION_NONE;
	if (has_test_attribute (method)) {
		pthread_mutex_lock (&profiler.lock);
		if (profiler.test_method_count == profiler.test_method_capacity)
			profiler.test_methods = grow (profiler.test_methods, &profiler.test_method_capacity, sizeof (MonoMethod *));
		profiler.test_methods [profiler.test_method_count++] = method;
		pthread_mutex_unlock (&profiler.lock);
	}
	return MONO_PROFILER_CALL_INSTRUMENTATION_ENTER | MONO_PROFILER_CALL_INSTRUMENTATION_LEAVE |
		MONO_PROFILER_CALL_INSTRUMENTATION_EXCEPTION_LEAVE;
}

static void
method_enter (MonoProfiler *prof, MonoMethod *method, MonoProfilerCallContext *context)
{
	ThreadState *state = &thread_state;
	int i;
	if (!state->test) {
		if (is_test_method (method)) {
			state->test = method;
			state->depth = 1;
			state->entered_count = 0;
		}
		return;
	}
	if (method == state->test) {
		state->depth++;
		return;
	}
	for (i = 0; i < state->entered_count; i++)
		if (state->entered [i] == method)
			return;
	if (state->entered_count == state->entered_capacity)
		state->entered = grow (state->entered, &state->entered_capacity, sizeof (MonoMethod *));
	state->entered [state->entered_count++] = method;
}

static void
method_left (MonoMethod *method)
{
	ThreadState *state = &thread_state;
	if (state->test == method && --state->depth == 0)
		test_ended (state);
}

static void
method_leave (MonoProfiler *prof, MonoMethod *method, MonoProfilerCallContext *context)
{
	method_left (method);
}

static void
method_exception_leave (MonoProfiler *prof, MonoMethod *method, MonoObject *exception)
{
	method_left (method);
}

static int
switched_on (void)
{
	const char *enabled = getenv ("COR_ENABLE_PROFILING");
	const char *id = getenv ("COR_PROFILER");
	return enabled && strcmp (enabled, "1") == 0 && id && strcasecmp (id, PROFILER_GUID) == 0;
}

void
mono_profiler_init_rapidtest (const char *desc)
{
	MonoProfilerHandle handle;
	const char *home = getenv ("HOME");
	char working_dir [4000];
	if (!switched_on () || !home)
		return;

	snprintf (working_dir, sizeof (working_dir), "%s/.RapidTest", home);
	mkdir (working_dir, 0755);
	snprintf (profiler.data_file, sizeof (profiler.data_file), "%s/%s", working_dir, DATA_FILE_NAME);
	pthread_mutex_init (&profiler.lock, NULL);

	handle = mono_profiler_create (&profiler);
	mono_profiler_set_call_instrumentation_filter_callback (handle, filter_method);
	mono_profiler_set_method_enter_callback (handle, method_enter);
	mono_profiler_set_method_leave_callback (handle, method_leave);
	mono_profiler_set_method_exception_leave_callback (handle, method_exception_leave);
}
