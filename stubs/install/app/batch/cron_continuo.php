<?php
// Stand-in for the application's batch script of the same name: adds its name and the time to
// cron.log in the install folder, so that a run can be seen.
file_put_contents(__DIR__ . '/../../cron.log', basename(__FILE__) . ' ' . date('c') . "\n", FILE_APPEND);
